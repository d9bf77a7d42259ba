/* Stand-in for FTDI's D2XX driver (libftd2xx.so), the K-line cable and one control module at
 * address 0x46, for the tests and the example: the machines have no cable and no car.
 * Only device 0. Every byte written is echoed; FT_Read gives at once what is buffered. */
#include <string.h>
#include <time.h>

enum { IDLE, INIT, KEYS, SESSION };
static int mode, level = 1, bits[32], nbits;
static double since;
static unsigned char rx[4096], in[256], out[256], counter;
static int rxHead, rxTail, inLen, outLen, outPos, waiting, ident;
static const char *texts[] = { "STUB MODULE 46", "K-LINE 10400" };

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void push(unsigned char b)
{
    rx[rxTail++] = b;
}

/* Counts the bits of the level that held since the last break call, 200 ms a bit. */
static void hold(int next)
{
    double t = now();
    int n = (int)((t - since) / 0.2 + 0.5);
    while (mode == INIT && n-- > 0 && nbits < 32)
        bits[nbits++] = level;
    since = t;
    level = next;
}

static void answer(unsigned char title, const unsigned char *data, int n)
{
    out[0] = n + 3;
    out[1] = ++counter;
    out[2] = title;
    memcpy(out + 3, data, n);
    out[n + 3] = 0x03;
    outLen = n + 4;
    outPos = waiting = 0;
}

static void identify(void)
{
    static const unsigned char coding[] = { 0x00, 0x01, 0x07, 0x12, 0x34 };
    if (ident < 2)
        answer(0xF6, (const unsigned char *)texts[ident], strlen(texts[ident]));
    else
        answer(0xF6, coding, 5);
    ident++;
}

static void take(unsigned char b)
{
    if (mode == KEYS)
    {
        mode = b == 0x75 ? SESSION : IDLE;
        counter = ident = inLen = 0;
        if (mode == SESSION)
            identify();
    }
    else if (mode == SESSION && waiting)
    {
        if (b == (unsigned char)~out[outPos])
            waiting = 0, outPos++;
    }
    else if (mode == SESSION)
    {
        in[inLen++] = b;
        if (inLen - 1 < in[0])
        {
            push(~b);
            return;
        }
        inLen = 0;
        counter = in[1];
        if (ident <= 2)
            identify();
        else if (in[2] == 0x09)
            answer(0x09, 0, 0);
        else if (in[2] == 0x29)
        {
            unsigned char values[9];
            for (int i = 0; i < 3; i++)
            {
                values[3 * i] = i + 1;
                values[3 * i + 1] = in[3];
                values[3 * i + 2] = in[3] * (i + 1);
            }
            answer(0xE7, values, 9);
        }
        else if (in[2] == 0x06)
            mode = IDLE;
        else
            answer(0x0A, 0, 0);
    }
}

int FT_Open(int device, void **handle)
{
    if (device != 0)
        return 2;
    *handle = rx;
    mode = IDLE;
    level = 1;
    rxHead = rxTail = 0;
    return 0;
}

int FT_SetBaudRate(void *handle, unsigned baud) { return 0; }
int FT_SetTimeouts(void *handle, unsigned readMs, unsigned writeMs) { return 0; }
int FT_Close(void *handle) { return 0; }

int FT_SetBreakOn(void *handle)
{
    if (mode != INIT)
    {
        /* A new 5-baud init begins with its start bit. */
        mode = INIT;
        nbits = 0;
        since = now();
    }
    if (level == 1)
        hold(0);
    return 0;
}

int FT_SetBreakOff(void *handle)
{
    if (level == 0)
        hold(1);
    return 0;
}

int FT_Purge(void *handle, unsigned mask)
{
    if (mask & 1)
        rxHead = rxTail = 0;
    return 0;
}

int FT_Write(void *handle, const unsigned char *buffer, unsigned count, unsigned *written)
{
    for (unsigned i = 0; i < count; i++)
    {
        push(buffer[i]);
        take(buffer[i]);
    }
    *written = count;
    return 0;
}

int FT_Read(void *handle, unsigned char *buffer, unsigned count, unsigned *read)
{
    if (mode == INIT)
    {
        /* The stop bit has ended: start bit 0, 7 address bits LSB first, odd parity, stop bit 1. */
        int address = 0, ones = 0;
        hold(1);
        for (int i = 1; i <= 8; i++)
            ones += bits[i];
        for (int i = 1; i <= 7; i++)
            address |= bits[i] << (i - 1);
        mode = IDLE;
        if (nbits >= 10 && bits[0] == 0 && bits[9] == 1 && ones % 2 == 1 && address == 0x46)
        {
            mode = KEYS;
            push(0x55);
            push(0x01);
            push(0x8A);
        }
    }
    if (mode == SESSION && outPos < outLen && !waiting)
    {
        push(out[outPos]);
        /* The end byte gets no complement. */
        if (outPos == outLen - 1)
            outPos++;
        else
            waiting = 1;
    }
    *read = 0;
    while (*read < count && rxHead < rxTail)
        buffer[(*read)++] = rx[rxHead++];
    if (rxHead == rxTail)
        rxHead = rxTail = 0;
    return 0;
}
