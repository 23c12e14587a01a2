/*
 * Stand-in for the banknote-checking device, its SDK monironApi.dll and its update server, so that
 * MonironsApi can run where none of them exists. Two devices, IDs 0 and 1, live in memory; the note
 * lying in device ID is the line "<currency> <denomination>" of note<ID>.txt in the current
 * directory, and the update server is a folder under it. Every operation completes at once.
 * Errors: -1 no such connected device, -2 no such file, -3 buffer too small, -4 refused or full.
 */
#include <stdio.h>
#include <string.h>

#define NDEV 2
#define NBASE 16

typedef struct { int mode, firmwareVersion, baseCount; } MonironInfo;
typedef struct { char currency[4]; int denomination; } noteInfo;
typedef struct { char name[32]; int size; } MonironIndxBaseInfo;

static struct {
    int on, mode, firmware, code, done, nbase, qlen;
    MonironIndxBaseInfo base[NBASE];
    unsigned char q[4096];
} dev[NDEV] = { { .firmware = 1 }, { .firmware = 1 } };
static char server[256] = ".";

#define DEV(ID) if (ID < 0 || ID >= NDEV || !dev[ID].on) return -1
#define MIN(a, b) ((a) < (b) ? (a) : (b))

int connectAllMoniron(void) { for (int i = 0; i < NDEV; i++) dev[i].on = 1; return NDEV; }
int disconnectAllMoniron(void) { for (int i = 0; i < NDEV; i++) dev[i].on = 0; return 0; }
int checkConnectMoniron(int ID) { return ID >= 0 && ID < NDEV && dev[ID].on; }
int setModeMoniron(int ID, int Mode, int CalBack) { DEV(ID); dev[ID].mode = Mode; return 0; }
int getModeMoniron(int ID, int *Mode) { DEV(ID); *Mode = dev[ID].mode; return 0; }

int getInfoMoniron(int ID, MonironInfo *info, int size)
{
    DEV(ID);
    MonironInfo i = { dev[ID].mode, dev[ID].firmware, dev[ID].nbase };
    memcpy(info, &i, MIN((size_t)size, sizeof i));
    return 0;
}

int getSerialNumMoniron(int ID, char *Serial, int buf_size) { DEV(ID); snprintf(Serial, buf_size, "MN%08d", 1000 + ID); return 0; }

int getVersionDllMoniron(int ID, int *sys_ver, int *dll_ver)
{
    DEV(ID);
    *sys_ver = dev[ID].firmware;
    *dll_ver = 100; /* the stand-in's own version */
    return 0;
}

int getNoteInfoMoniron(int ID, noteInfo *note, int size)
{
    DEV(ID);
    char path[32];
    noteInfo n = { "" };
    snprintf(path, sizeof path, "note%d.txt", ID);
    FILE *f = fopen(path, "r");
    int got = f ? fscanf(f, "%3s %d", n.currency, &n.denomination) : 0;
    if (f) fclose(f);
    if (got != 2) return -2;
    memcpy(note, &n, MIN((size_t)size, sizeof n));
    return 0;
}

static void complete(int ID, int code) { dev[ID].code = code; dev[ID].done = 1; }
int sendCmdMoniron(int ID, int Cmd) { DEV(ID); complete(ID, Cmd); return 0; }

int IsCompleteMoniron(int ID, int *CodeOperate, int *percent)
{
    DEV(ID);
    *CodeOperate = dev[ID].code;
    *percent = dev[ID].done ? 100 : 0;
    return dev[ID].done;
}

int writeMoniron(int ID, const unsigned char *buf, int size)
{
    DEV(ID);
    int n = MIN(size, (int)sizeof dev[ID].q - dev[ID].qlen);
    memcpy(dev[ID].q + dev[ID].qlen, buf, n);
    dev[ID].qlen += n;
    return n;
}

int readMoniron(int ID, unsigned char *buf, int size)
{
    DEV(ID);
    int n = MIN(size, dev[ID].qlen);
    memcpy(buf, dev[ID].q, n);
    memmove(dev[ID].q, dev[ID].q + n, dev[ID].qlen -= n);
    return n;
}

/* The name arrives as UTF-16; the stand-in keeps the low byte of each character. */
int setServerSubDir(const unsigned short *SubDirName)
{
    int i;
    for (i = 0; SubDirName[i] && i < (int)sizeof server - 1; i++) server[i] = (char)SubDirName[i];
    server[i] = 0;
    return 0;
}

/* Reads file Name from the server folder into buf; sizeUpdate gets its size even when it won't fit. */
static int fetch(int ID, const char *Name, void *buf, unsigned size, unsigned *sizeUpdate)
{
    DEV(ID);
    char path[512];
    snprintf(path, sizeof path, "%s/%s", server, Name);
    FILE *f = fopen(path, "rb");
    if (!f) return -2;
    fseek(f, 0, SEEK_END);
    *sizeUpdate = (unsigned)ftell(f);
    int ret = *sizeUpdate > size ? -3 : 0;
    rewind(f);
    if (!ret) fread(buf, 1, *sizeUpdate, f);
    fclose(f);
    return ret;
}

int getUpdateBaseMoniron(int ID, const char *n, void *b, unsigned s, unsigned *u) { return fetch(ID, n, b, s, u); }
int getUpdateBinMoniron(int ID, const char *n, void *b, unsigned s, unsigned *u) { return fetch(ID, n, b, s, u); }

int updateBaseMoniron(int ID, const void *DNL, const char *name, int Size)
{
    DEV(ID);
    int i = 0;
    while (i < dev[ID].nbase && strncmp(dev[ID].base[i].name, name, 31)) i++;
    if (i == NBASE) return -4;
    if (i == dev[ID].nbase) dev[ID].nbase++;
    snprintf(dev[ID].base[i].name, 32, "%s", name);
    dev[ID].base[i].size = Size;
    complete(ID, 0x100);
    return 0;
}

int updateBaseAllMoniron(const void *DNL, const char *name, int Size)
{
    int n = 0;
    for (int i = 0; i < NDEV; i++) n += updateBaseMoniron(i, DNL, name, Size) == 0;
    return n;
}

/* The paid update needs the maker's server to accept the password: this stand-in never does. */
int updateBasePayMoniron(int ID, const void *DNL, const char *Name, int sizeBase, const char *Pass) { DEV(ID); return -4; }

int getBaseListMoniron(int ID, MonironIndxBaseInfo *mibi, unsigned size)
{
    DEV(ID);
    int n = MIN((unsigned)dev[ID].nbase, size / sizeof *mibi);
    memcpy(mibi, dev[ID].base, n * sizeof *mibi);
    return n;
}

int updateBinAllMoniron(const void *BinBuf, const char *name, int Size)
{
    int n = 0;
    for (int i = 0; i < NDEV; i++)
        if (dev[i].on) { dev[i].firmware++; complete(i, 0x100); n++; }
    return n;
}
