/* Device firmware stand-in: the board's temperature, buzzer and intrusion detection. The
 * application sounds the buzzer while digital input 5 (the one no output follows) is on, and
 * prints the temperature and the intrusion state it is given.
 * Only the loop's thread touches the buzzer's state. */
#include "fw.h"
#include <stddef.h>

typedef void (*buzzer_cb)(uint8_t on, uint16_t freq);

enum { TYPE_DIN = 0x01, BUZZER_INPUT = 4, BUZZER_HZ = 2000 };

int io_get(uint8_t type, int id);

static buzzer_cb buzzer;
static int buzzing;

EXPORT void registerBoardcb(buzzer_cb cb)
{
    buzzer = cb;
}

/* In °C. */
EXPORT void batchgSetTemperature(int16_t temp)
{
    fw_log("Temperature %d C", temp);
}

EXPORT void boardSetIntrusion(uint8_t detected)
{
    fw_log("Intrusion %s", detected ? "detected" : "cleared");
}

static void set_buzzer(int on)
{
    if (on == buzzing || !buzzer) return;
    buzzing = on;
    buzzer((uint8_t)on, BUZZER_HZ);
    fw_log("Buzzer %s", on ? "on" : "off");
}

static void board_tick(void)
{
    set_buzzer(io_get(TYPE_DIN, BUZZER_INPUT) != 0);
}

static void board_stop(void)
{
    set_buzzer(0);
}

static fw_module board = { NULL, board_tick, board_stop };
FW_MODULE(board)
