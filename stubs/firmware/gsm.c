/* Device firmware stand-in: the GSM modem. It is powered on at boot; while the selected SIM is
 * present the loop reads each SMS the user sends to the device (peek/read) and answers it with
 * the same SMS (a text is also handed to fw_command as a received line), answers a call from the
 * user after a second's ringing and echoes the DTMF keys pressed during the call. SIM presence,
 * signal, status, provider, cell and the network choices are stored as the program sets them. */
#include "fw.h"
#include <stdio.h>
#include <string.h>

void fw_command(const char *line);

typedef void (*power_cb)(uint8_t power);
typedef void (*send_sms_cb)(const char *number, const uint8_t *message, uint8_t msglen, uint8_t dcs);
typedef void (*voice_call_cb)(int accept);
typedef void (*make_call_cb)(const char *number, uint8_t clir);
typedef void (*set_provider_cb)(int plmn);
typedef void (*play_dtmf_cb)(int dtmf);
typedef int (*peek_sms_cb)(void);
typedef int (*read_sms_cb)(char *number, uint8_t *message, int *length);
typedef void (*set_antenna_cb)(uint8_t antenna);
typedef void (*get_iccid_cb)(int mode, char *iccid, char *imsi);

static struct {
    power_cb power;
    send_sms_cb send_sms;
    voice_call_cb voice_call;
    make_call_cb make_call;
    set_provider_cb set_provider;
    play_dtmf_cb play_dtmf;
    peek_sms_cb peek_sms;
    read_sms_cb read_sms;
    set_antenna_cb set_antenna;
    get_iccid_cb get_iccid;
} cb;

/* The network types the modem knows (bits), as the program shows them. */
#define GSM_NETWORKS 0x07

enum { CALL_IDLE, CALL_RINGING, CALL_ACTIVE };

static int powered, sim_present[3], sim_read, provider, provider_told, call, dtmf_echo;
static int signal_level, net_status, networks = GSM_NETWORKS;
static uint8_t network;
static uint16_t cellid, lac;
static uint64_t ring_start;
static char caller[21];

EXPORT void gsm_register_calls(power_cb p, send_sms_cb s, voice_call_cb v, make_call_cb m, set_provider_cb sp,
                               play_dtmf_cb d, peek_sms_cb peek, read_sms_cb read, set_antenna_cb a, get_iccid_cb i)
{
    fw_lock();
    cb.power = p;
    cb.send_sms = s;
    cb.voice_call = v;
    cb.make_call = m;
    cb.set_provider = sp;
    cb.play_dtmf = d;
    cb.peek_sms = peek;
    cb.read_sms = read;
    cb.set_antenna = a;
    cb.get_iccid = i;
    fw_unlock();
}

/* The slot in use: the first one with a SIM, 0 when none. */
EXPORT uint8_t gsm_get_selected_sim(void)
{
    return sim_present[1] ? 1 : sim_present[2] ? 2 : 0;
}

EXPORT void gsm_setsimpresent(int mode, int present)
{
    if (mode < 1 || mode > 2) return;
    if (sim_present[mode] == !!present) return;
    sim_present[mode] = !!present;
    sim_read = 0;
    fw_log("SIM %d %s", mode, present ? "inserted" : "removed");
}

EXPORT void gsm_setprovider(int plmn)
{
    provider = plmn;
    fw_log("GSM provider %d", plmn);
}

EXPORT void gsm_setstatus(int status)
{
    net_status = status;
    fw_log("GSM network status %d", status);
}

EXPORT void gsm_setsignal(int level)
{
    signal_level = level;
    fw_log("GSM signal level %d", level);
}

EXPORT void gsm_setmastinfo(uint16_t cell, uint16_t area)
{
    cellid = cell;
    lac = area;
    fw_log("GSM cell %u, LAC %u", cell, area);
}

EXPORT int gsm_available_network(void)
{
    return GSM_NETWORKS;
}

EXPORT void gsm_set_available_network(int mask)
{
    networks = mask & GSM_NETWORKS;
    fw_log("GSM networks 0x%02X", networks);
}

EXPORT void gsm_set_network(uint8_t n)
{
    network = n;
}

EXPORT uint8_t gsm_get_network(void)
{
    return network;
}

/* The user calls the device: 0 when it rings, 1 when the modem is off, has no SIM or is busy. */
EXPORT int gsm_inject_call(const char *callerid)
{
    fw_lock();
    int ret = 1;
    if (powered && gsm_get_selected_sim() && call == CALL_IDLE) {
        snprintf(caller, sizeof caller, "%s", callerid);
        call = CALL_RINGING;
        ring_start = fw_ms();
        ret = 0;
    }
    fw_unlock();
    fw_log(ret ? "Call from %s refused" : "Call from %s ringing", callerid);
    return ret;
}

/* The user ends the call (0); 1 would take a call the device made, which it never does. */
EXPORT void gsm_accept_call(int accept)
{
    if (accept || call == CALL_IDLE) return;
    call = CALL_IDLE;
    fw_log("Call ended by the caller");
}

/* The device hangs up. */
EXPORT uint8_t gsmHangup(void)
{
    voice_call_cb v = cb.voice_call;
    if (call == CALL_IDLE) return 1;
    call = CALL_IDLE;
    fw_log("Call hung up");
    if (v) v(0);
    return 0;
}

/* A key ('0'-'9', '*', '#') the caller pressed; the device plays it back. */
EXPORT void gsm_send_dtmf(int key)
{
    if (call != CALL_ACTIVE) return;
    fw_log("DTMF %c", key);
    dtmf_echo = key;
}

static void gsm_boot(void)
{
    powered = 1;
    call = CALL_IDLE;
    sim_read = 0;
    provider_told = 0;
    fw_log("GSM modem on");
    if (cb.power) cb.power(1);
    if (cb.set_antenna) cb.set_antenna(0);
}

/* The SIM in use is read once it is inserted. */
static void read_sim(int slot)
{
    char iccid[32] = "", imsi[32] = "";
    if (cb.get_iccid) cb.get_iccid(slot, iccid, imsi);
    fw_log("SIM %d: ICCID %s, IMSI %s", slot, iccid, imsi);
}

/* An SMS the user sent, read and sent back to its number. */
static void answer_sms(void)
{
    char number[32] = "";
    uint8_t message[200] = { 0 };
    int length = 0;
    int type = cb.read_sms(number, message, &length);
    if (type == 1) {
        fw_log("PDU from %s, %d bytes", number, length);
        if (cb.send_sms) cb.send_sms(number, message, (uint8_t)length, 0x04);
    } else if (type == 2) {
        fw_log("SMS from %s: %s", number, (char *)message);
        fw_command((char *)message);
        if (cb.send_sms) cb.send_sms(number, message, 0, 0);
    }
}

static void gsm_tick(void)
{
    int slot = gsm_get_selected_sim();
    if (!powered) return;
    if (slot && !sim_read) {
        sim_read = 1;
        read_sim(slot);
    }
    if (provider != provider_told && cb.set_provider) {
        provider_told = provider;
        cb.set_provider(provider);
    }
    if (slot && cb.peek_sms && cb.read_sms && cb.peek_sms()) answer_sms();
    if (call == CALL_RINGING && fw_ms() - ring_start >= 1000) {
        call = CALL_ACTIVE;
        fw_log("Call from %s answered", caller);
        if (cb.voice_call) cb.voice_call(1);
    }
    int key = dtmf_echo;
    if (key) {
        dtmf_echo = 0;
        if (cb.play_dtmf) cb.play_dtmf(key);
    }
}

static void gsm_stop(void)
{
    powered = 0;
    call = CALL_IDLE;
    fw_log("GSM modem off");
}

static fw_module gsm = { gsm_boot, gsm_tick, gsm_stop };
FW_MODULE(gsm)
