/* Device firmware stand-in: the network. The gateway parameters are stored as gwSetParam gives
 * them and handed back by gwGetParam, and the Ethernet cable state as ethDriverLink reports it.
 * The exports are called under the MPK lock, so the loop logs the changes. */
#include "fw.h"
#include <string.h>

static struct {
    int8_t enabled;
    uint16_t port, max_conn_attempt, max_send_req, timeout, alive;
    char addr[256], key[256];
    uint8_t cryptkey[16];
} gw = { 0, 5001, 3, 3, 30, 300 };
static int link = -1, link_changed, gw_changed;

static void copy(char *to, const char *from)
{
    strncpy(to, from ? from : "", 255);
    to[255] = 0;
}

EXPORT int gwSetParam(int8_t gw_enabled, uint16_t gw_port, uint16_t max_conn_attempt, uint16_t max_send_req,
                      uint16_t timeout, uint16_t alive, const char *addr, const char *key, const uint8_t *cryptkey)
{
    fw_lock();
    gw.enabled = gw_enabled;
    gw.port = gw_port;
    gw.max_conn_attempt = max_conn_attempt;
    gw.max_send_req = max_send_req;
    gw.timeout = timeout;
    gw.alive = alive;
    copy(gw.addr, addr);
    copy(gw.key, key);
    memcpy(gw.cryptkey, cryptkey, sizeof gw.cryptkey);
    gw_changed = 1;
    fw_unlock();
    return 0;
}

EXPORT int gwGetParam(int8_t *gw_enabled, uint16_t *gw_port, uint16_t *max_conn_attempt, uint16_t *max_send_req,
                      uint16_t *timeout, uint16_t *alive, char *addr, char *key, uint8_t *cryptkey)
{
    fw_lock();
    *gw_enabled = gw.enabled;
    *gw_port = gw.port;
    *max_conn_attempt = gw.max_conn_attempt;
    *max_send_req = gw.max_send_req;
    *timeout = gw.timeout;
    *alive = gw.alive;
    strcpy(addr, gw.addr);
    strcpy(key, gw.key);
    memcpy(cryptkey, gw.cryptkey, sizeof gw.cryptkey);
    fw_unlock();
    return 0;
}

EXPORT void ethDriverLink(int present)
{
    fw_lock();
    link_changed |= link != !!present;
    link = !!present;
    fw_unlock();
}

static void net_tick(void)
{
    if (link_changed) {
        link_changed = 0;
        fw_log("Ethernet cable %s", link ? "connected" : "disconnected");
    }
    if (gw_changed) {
        gw_changed = 0;
        fw_log("Gateway %s: %s:%u", gw.enabled ? "enabled" : "disabled", gw.addr, gw.port);
    }
}

static fw_module net = { NULL, net_tick, NULL };
FW_MODULE(net)
