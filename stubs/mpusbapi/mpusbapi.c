/*
 * Stand-in for the vendor's Windows USB library mpusbapi.dll and for the USB motion-sensor unit
 * behind it, neither of which exists on this system. Built as DLLs/libmpusbapi.so beside
 * SoltaVio.exe; App.config maps DLLs\mpusbapi.dll to it for Mono.
 *
 * It plays one unit whose state is a text file (path in MPUSB_DEVICE, default device.txt in the
 * working folder), written back whenever the unit's flash, mode or firmware changes:
 *   name <USB name>, vid, pid, serial, mode application|bootloader, bootloader <10 digits>,
 *   firmware <10 digits>, date <bootloader date>, bulk <n> <64 bytes in hex>, image <hex>.
 * The unit is plugged in while the file exists. After each restart it is off the bus for a second;
 * programming a block of its flash takes 10 ms.
 * In its application it answers (as DeviceHandler and DataProcessing read them):
 *   31 06          the 50-byte version packet, bootloader digits at 8-17, firmware at 24-33
 *   31 12 n        67 bytes: 3 header bytes and the 64 bytes of bulk n
 *   31 11 n + 64   stores the 64 bytes as bulk n
 *   31 13          restarts into its bootloader
 * In its bootloader it answers the requests written at the top of BootLoaderIF.cs; the image it
 * is given becomes its firmware, which reports the image's first 10 bytes as its digits.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/time.h>
#include <unistd.h>

#define BULKS 256
#define BULK_SIZE 64
#define DIGITS 10
#define IMAGE_MAX (512 * 1024)
#define HANDLE_INVALID (-1)

static struct {
    char name[64], vid[8], pid[8], serial[32], mode[16], bootloader[16], firmware[16], date[16];
    unsigned char bulk[BULKS][BULK_SIZE];
    int has_bulk[BULKS];
    unsigned char image[IMAGE_MAX];
    long image_len;
} unit;

static unsigned char answer[BULK_SIZE + 3];
static int answer_len;
static int generation = 1;
static double off_bus_until;

static const char *state_path(void)
{
    const char *path = getenv("MPUSB_DEVICE");
    return path && *path ? path : "device.txt";
}

static double now(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return tv.tv_sec + tv.tv_usec / 1e6;
}

static long from_hex(const char *text, unsigned char *out, long max)
{
    long n = 0;
    unsigned int byte;
    while (n < max && sscanf(text + 2 * n, "%2x", &byte) == 1)
        out[n++] = (unsigned char)byte;
    return n;
}

static void copy_field(char *field, size_t size, const char *value)
{
    snprintf(field, size, "%s", value);
    field[strcspn(field, "\r\n")] = 0;
}

/* Reads the unit's state; 0 while it is unplugged. */
static int load(void)
{
    static char line[2 * IMAGE_MAX + 64];
    FILE *file = fopen(state_path(), "r");
    if (!file)
        return 0;
    memset(&unit, 0, sizeof unit);
    while (fgets(line, sizeof line, file)) {
        char *value = strchr(line, ' ');
        if (line[0] == '#' || !value)
            continue;
        *value++ = 0;
        if (!strcmp(line, "name")) copy_field(unit.name, sizeof unit.name, value);
        else if (!strcmp(line, "vid")) copy_field(unit.vid, sizeof unit.vid, value);
        else if (!strcmp(line, "pid")) copy_field(unit.pid, sizeof unit.pid, value);
        else if (!strcmp(line, "serial")) copy_field(unit.serial, sizeof unit.serial, value);
        else if (!strcmp(line, "mode")) copy_field(unit.mode, sizeof unit.mode, value);
        else if (!strcmp(line, "bootloader")) copy_field(unit.bootloader, sizeof unit.bootloader, value);
        else if (!strcmp(line, "firmware")) copy_field(unit.firmware, sizeof unit.firmware, value);
        else if (!strcmp(line, "date")) copy_field(unit.date, sizeof unit.date, value);
        else if (!strcmp(line, "image")) unit.image_len = from_hex(value, unit.image, IMAGE_MAX);
        else if (!strcmp(line, "bulk")) {
            char *hex;
            long n = strtol(value, &hex, 10);
            if (n >= 0 && n < BULKS) {
                from_hex(hex + 1, unit.bulk[n], BULK_SIZE);
                unit.has_bulk[n] = 1;
            }
        }
    }
    fclose(file);
    return 1;
}

static void save(void)
{
    char temp[4096];
    long i, n;
    FILE *file;
    snprintf(temp, sizeof temp, "%s.tmp", state_path());
    if (!(file = fopen(temp, "w")))
        return;
    fprintf(file, "# Stand-in USB unit (stubs/mpusbapi): delete this file to unplug the unit\n");
    fprintf(file, "name %s\nvid %s\npid %s\nserial %s\nmode %s\nbootloader %s\nfirmware %s\ndate %s\n",
            unit.name, unit.vid, unit.pid, unit.serial, unit.mode, unit.bootloader, unit.firmware, unit.date);
    for (n = 0; n < BULKS; n++) {
        if (!unit.has_bulk[n])
            continue;
        fprintf(file, "bulk %ld ", n);
        for (i = 0; i < BULK_SIZE; i++)
            fprintf(file, "%02x", unit.bulk[n][i]);
        fputc('\n', file);
    }
    if (unit.image_len) {
        fputs("image ", file);
        for (i = 0; i < unit.image_len; i++)
            fprintf(file, "%02x", unit.image[i]);
        fputc('\n', file);
    }
    fclose(file);
    rename(temp, state_path());
}

/* Plugged in and on the bus. */
static int present(void)
{
    return load() && now() >= off_bus_until;
}

/* A handle opened since the unit's last restart. */
static int valid(int handle)
{
    return handle >= 0 && handle / 2 == generation && present();
}

static void restart(const char *mode)
{
    copy_field(unit.mode, sizeof unit.mode, mode);
    generation++;
    off_bus_until = now() + 1.0;
    save();
}

static void reply(const unsigned char *data, int len)
{
    memcpy(answer, data, len);
    answer_len = len;
}

static void application(const unsigned char *packet, int len)
{
    unsigned char out[BULK_SIZE + 3] = { 0x30, 0 };
    if (len < 2 || packet[0] != 0x31)
        return;
    out[1] = packet[1];
    if (packet[1] == 0x06) {
        memcpy(out + 8, unit.bootloader, strnlen(unit.bootloader, DIGITS));
        memcpy(out + 24, unit.firmware, strnlen(unit.firmware, DIGITS));
        reply(out, 50);
    } else if (packet[1] == 0x12 && len >= 3) {
        out[2] = packet[2];
        memcpy(out + 3, unit.bulk[packet[2]], BULK_SIZE);
        reply(out, sizeof out);
    } else if (packet[1] == 0x11 && len >= 3 + BULK_SIZE) {
        memcpy(unit.bulk[packet[2]], packet + 3, BULK_SIZE);
        unit.has_bulk[packet[2]] = 1;
        save();
    } else if (packet[1] == 0x13) {
        restart("bootloader");
    }
}

static void bootloader(const unsigned char *packet, int len)
{
    unsigned char out[2 + 2 * DIGITS] = { 0x55, 0xA1 };
    if (len < 2 || packet[0] != 0x55)
        return;
    if (packet[1] == 0xA1) {
        memcpy(out + 2, unit.bootloader, strnlen(unit.bootloader, DIGITS));
        memcpy(out + 2 + DIGITS, unit.date, strnlen(unit.date, DIGITS));
        reply(out, sizeof out);
    } else if (packet[1] == 0xA2 && len >= 7) {
        long offset = packet[2] | packet[3] << 8 | packet[4] << 16 | (long)packet[5] << 24;
        int count = packet[6];
        if (count > len - 7 || offset + count > IMAGE_MAX)
            return;
        if (offset == 0)
            unit.image_len = 0;
        memcpy(unit.image + offset, packet + 7, count);
        if (offset + count > unit.image_len)
            unit.image_len = offset + count;
        save();
        usleep(10000); /* programming a block of flash takes the unit a while */
    } else if (packet[1] == 0xA3) {
        long n = unit.image_len < DIGITS ? unit.image_len : DIGITS;
        memcpy(unit.firmware, unit.image, n);
        unit.firmware[n] = 0;
        restart("application");
    }
}

int _MPUSBGetDLLVersion(void)
{
    return 0x010100;
}

int _MPUSBGetDeviceCount(const char *vid_pid)
{
    char own[32];
    if (!present())
        return 0;
    snprintf(own, sizeof own, "vid_%s&pid_%s", unit.vid, unit.pid);
    return strcasecmp(own, vid_pid) == 0;
}

int _MPUSBOpen(int instance, const char *vid_pid, const char *endpoint, int direction, int reserved)
{
    if (instance != 0 || !_MPUSBGetDeviceCount(vid_pid))
        return HANDLE_INVALID;
    return generation * 2 + (direction & 1);
}

int _MPUSBClose(int handle)
{
    return handle != HANDLE_INVALID;
}

int _MPUSBWrite(int handle, const unsigned char *data, int len, int *sent, int timeout)
{
    *sent = 0;
    if (!valid(handle))
        return 0;
    answer_len = 0;
    if (!strcmp(unit.mode, "bootloader"))
        bootloader(data, len);
    else
        application(data, len);
    *sent = len;
    return 1;
}

int _MPUSBRead(int handle, unsigned char *data, int len, int *received, int timeout)
{
    *received = 0;
    if (!valid(handle) || answer_len == 0)
        return 0;
    *received = answer_len < len ? answer_len : len;
    memcpy(data, answer, *received);
    answer_len = 0;
    return 1;
}
