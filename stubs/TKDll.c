/* Stand-in for the TouchKey device DLL (TKDll.dll) that TouchKeyData.TKDll declares; there is no
 * device here. The attached devices are the serial numbers listed one a line in the file that the
 * environment variable TOUCHKEY_DEVICES names, read again at each call (unset or missing: none).
 * Every call prints one line to standard output with what it received, decoded from the structures;
 * the array lengths come from the counts that OpenLCD received for the handle. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    const char *SerialNumber;
    uint16_t Contrast, Backlight, NumberOfLayers, NumberOfGraphics, NumberOfTextfields;
    intptr_t LCDHandle;
} LCD_DATA;

typedef struct { uint8_t VK_Code; int32_t make; uint8_t Scan_Code[8]; } BUTTON_KEY;

typedef struct {
    const char *name;
    uint16_t xPixel, yPixel, wPixel, hPixel, Font;
    uint8_t TextMode, RectangleMode;
    int32_t inverse, press, beep;
    uint16_t beepfreq, beepduration;
    uint8_t TouchIndex;
    int32_t keyboardOutput;
    const char *StartLayer;
    uint16_t numberOfKeys;
    BUTTON_KEY *TouchValue;
} BUTTON_DATA_TRANS;

typedef struct {
    uint16_t index;
    const char *name;
    uint16_t poskey, numOfButtons;
    BUTTON_DATA_TRANS *buttonData;
} LAYER_DATA_TRANS;

typedef struct { uint16_t index, xPixel, yPixel; int32_t isAnimated; } GRAPHIC_DATA;

typedef struct {
    const char *name, *showinlayer;
    uint16_t keytostart;
    int32_t erasedisplay;
    uint16_t NumberOfGraphicData;
    GRAPHIC_DATA *graphic_data;
} GRAPHIC_TRANS;

typedef struct {
    const char *text;
    uint16_t xPixel, yPixel, wPixel, hPixel, font;
    int32_t inverse, setunderline;
    uint8_t textmode;
} TEXT_DATA;

typedef struct {
    const char *name, *showinlayer;
    uint16_t keytostart;
    int32_t erasedisplay;
    uint16_t NumberOfTextData;
    TEXT_DATA *text_data;
} TEXT_TRANS;

/* devices opened so far; an LCD handle is its slot + 1, a keyboard handle its slot + 0x101 */
#define MAX_DEVICES 16
static struct { char serial[64]; uint16_t layers, graphics, texts; int lcd; } devices[MAX_DEVICES];
static int device_count;

static const char *str(const char *s) { return s ? s : ""; }

/* serial NULL: is any device attached */
static int attached(const char *serial)
{
    const char *path = getenv("TOUCHKEY_DEVICES");
    char line[256];
    int found = 0;
    FILE *f = path ? fopen(path, "r") : NULL;

    if (f == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        found = line[0] && (serial == NULL || strcmp(line, serial) == 0);
    }
    fclose(f);
    return found;
}

static int slot(const char *serial)
{
    int i;
    for (i = 0; i < device_count; i++)
        if (strcmp(devices[i].serial, serial) == 0)
            return i;
    if (device_count == MAX_DEVICES)
        return -1;
    snprintf(devices[device_count].serial, sizeof devices[0].serial, "%s", serial);
    return device_count++;
}

/* the device of an open LCD handle that is still attached, else NULL */
static const char *begin(const char *call, intptr_t h)
{
    int i = (int)h - 1;
    printf("%s handle=%ld", call, (long)h);
    return i >= 0 && i < device_count && devices[i].lcd && attached(devices[i].serial) ? devices[i].serial : NULL;
}

static int end(int ok)
{
    printf(" -> %d\n", ok);
    fflush(stdout);
    return ok;
}

static void print_layer(const LAYER_DATA_TRANS *l)
{
    int b, k, s;
    printf(" {index=%u name=\"%s\" keytostart=%u buttons=[", l->index, str(l->name), l->poskey);
    for (b = 0; b < l->numOfButtons; b++) {
        const BUTTON_DATA_TRANS *d = &l->buttonData[b];
        printf("%s{text=\"%s\" x=%u y=%u w=%u h=%u font=%u textmode=%u framemode=%u inverse=%d press=%d"
               " beep=%d beepfreq=%u beepduration=%u touchindex=%u keyboardoutput=%d startlayer=\"%s\" keys=[",
               b ? " " : "", str(d->name), d->xPixel, d->yPixel, d->wPixel, d->hPixel, d->Font, d->TextMode,
               d->RectangleMode, d->inverse, d->press, d->beep, d->beepfreq, d->beepduration, d->TouchIndex,
               d->keyboardOutput, str(d->StartLayer));
        for (k = 0; k < d->numberOfKeys; k++) {
            printf("%s{vk=%u make=%d scan=", k ? " " : "", d->TouchValue[k].VK_Code, d->TouchValue[k].make);
            for (s = 0; s < 8; s++)
                printf("%s%02X", s ? " " : "", d->TouchValue[k].Scan_Code[s]);
            printf("}");
        }
        printf("]}");
    }
    printf("]}");
}

static void print_graphic(const GRAPHIC_TRANS *g)
{
    int i;
    printf(" {name=\"%s\" layer=\"%s\" keytostart=%u erase=%d fields=[", str(g->name), str(g->showinlayer),
           g->keytostart, g->erasedisplay);
    for (i = 0; i < g->NumberOfGraphicData; i++)
        printf("%s{index=%u x=%u y=%u animated=%d}", i ? " " : "", g->graphic_data[i].index,
               g->graphic_data[i].xPixel, g->graphic_data[i].yPixel, g->graphic_data[i].isAnimated);
    printf("]}");
}

static void print_text(const TEXT_TRANS *t)
{
    int i;
    printf(" {name=\"%s\" layer=\"%s\" keytostart=%u erase=%d fields=[", str(t->name), str(t->showinlayer),
           t->keytostart, t->erasedisplay);
    for (i = 0; i < t->NumberOfTextData; i++) {
        const TEXT_DATA *d = &t->text_data[i];
        printf("%s{text=\"%s\" x=%u y=%u w=%u h=%u font=%u inverse=%d underline=%d textmode=%u}", i ? " " : "",
               str(d->text), d->xPixel, d->yPixel, d->wPixel, d->hPixel, d->font, d->inverse, d->setunderline,
               d->textmode);
    }
    printf("]}");
}

int FindTouchkeyDevices(uint16_t TouchkeyVID, uint16_t TouchkeyPID, uint16_t ObvizaVID, uint16_t ObvizaPID)
{
    printf("FindTouchkeyDevices %04X:%04X %04X:%04X", TouchkeyVID, TouchkeyPID, ObvizaVID, ObvizaPID);
    return end(attached(NULL));
}

int FindTouchkeyDeviceBySerialnumber(const char *SerialNumber)
{
    printf("FindTouchkeyDeviceBySerialnumber serial=\"%s\"", str(SerialNumber));
    return end(SerialNumber != NULL && attached(SerialNumber));
}

intptr_t OpenLCD(LCD_DATA lcd)
{
    int i = lcd.SerialNumber && attached(lcd.SerialNumber) ? slot(lcd.SerialNumber) : -1;
    intptr_t h = i < 0 ? -1 : i + 1;

    if (i >= 0) {
        devices[i].layers = lcd.NumberOfLayers;
        devices[i].graphics = lcd.NumberOfGraphics;
        devices[i].texts = lcd.NumberOfTextfields;
        devices[i].lcd = 1;
    }
    printf("OpenLCD serial=\"%s\" contrast=%u backlight=%u layers=%u graphics=%u texts=%u -> %ld\n",
           str(lcd.SerialNumber), lcd.Contrast, lcd.Backlight, lcd.NumberOfLayers, lcd.NumberOfGraphics,
           lcd.NumberOfTextfields, (long)h);
    fflush(stdout);
    return h;
}

intptr_t OpenKeyboardBySerialnumber(const char *SerialNumber)
{
    int i = SerialNumber && attached(SerialNumber) ? slot(SerialNumber) : -1;
    intptr_t h = i < 0 ? -1 : i + 0x101;

    printf("OpenKeyboardBySerialnumber serial=\"%s\" -> %ld\n", str(SerialNumber), (long)h);
    fflush(stdout);
    return h;
}

int SetAllLCDLayer(intptr_t hDevice, const LAYER_DATA_TRANS *layers)
{
    const char *serial = begin("SetAllLCDLayer", hDevice);
    int i;
    if (serial)
        for (i = 0; i < devices[hDevice - 1].layers; i++)
            print_layer(&layers[i]);
    return end(serial != NULL);
}

int SetLCDLayer(intptr_t hDevice, LAYER_DATA_TRANS layer, int show)
{
    const char *serial = begin("SetLCDLayer", hDevice);
    if (serial) {
        printf(" show=%d", show);
        print_layer(&layer);
    }
    return end(serial != NULL);
}

int SetAllGraphics(intptr_t hDevice, const GRAPHIC_TRANS *graphics)
{
    const char *serial = begin("SetAllGraphics", hDevice);
    int i;
    if (serial)
        for (i = 0; i < devices[hDevice - 1].graphics; i++)
            print_graphic(&graphics[i]);
    return end(serial != NULL);
}

int SetGraphic(intptr_t hDevice, GRAPHIC_TRANS graphic)
{
    const char *serial = begin("SetGraphic", hDevice);
    if (serial)
        print_graphic(&graphic);
    return end(serial != NULL);
}

int SetAllTextFields(intptr_t hDevice, const TEXT_TRANS *textfields)
{
    const char *serial = begin("SetAllTextFields", hDevice);
    int i;
    if (serial)
        for (i = 0; i < devices[hDevice - 1].texts; i++)
            print_text(&textfields[i]);
    return end(serial != NULL);
}

int SetTextField(intptr_t hDevice, TEXT_TRANS textfield)
{
    const char *serial = begin("SetTextField", hDevice);
    if (serial)
        print_text(&textfield);
    return end(serial != NULL);
}
