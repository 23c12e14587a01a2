/*
 * Stand-in for the USB device and its library libPI2200.dll, so that MonironsApi can run where
 * neither exists: two devices, IDs 0 and 1, each with the identity held in the table below.
 * Strings come and go as NUL-terminated UTF-16; vendor and product fit in 16 characters.
 */
static const struct { int vid, pid; const char *vendor, *product; } dev[] = {
    { 0x1234, 0x0001, "Stand-in", "Checker A" },
    { 0x1234, 0x0002, "Stand-in", "Checker B" },
};

#define DEV(ID) if (ID < 0 || ID > 1) return -1

static void put(unsigned short *out, const char *s) { while ((*out++ = (unsigned char)*s++)); }

int testDevice_PI2200(int ID, int vid, int pid) { DEV(ID); return dev[ID].vid == vid && dev[ID].pid == pid; }

int get_device_VID_PID_PI2200(int ID, int *vid, int *pid)
{
    DEV(ID);
    *vid = dev[ID].vid;
    *pid = dev[ID].pid;
    return 0;
}

int get_device_string_PI2200(int ID, unsigned short *vendor, unsigned short *product)
{
    DEV(ID);
    put(vendor, dev[ID].vendor);
    put(product, dev[ID].product);
    return 0;
}

int compDevice_PI2200(int ID, const unsigned short *str)
{
    DEV(ID);
    const char *s = dev[ID].product;
    while (*s && *str == (unsigned char)*s) s++, str++;
    return !*s && !*str;
}

/* The device is present (1) when str names it, by its product string. */
int read_device_state_PI2200(int ID, const unsigned short *str) { return compDevice_PI2200(ID, str); }
