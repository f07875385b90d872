/* Stand-in for the two functions of Windows' user32 that Form1 imports. keybd_event prints
 * each key event on standard output instead of pressing a key; MapVirtualKey knows the
 * US keyboard's set-1 scan codes of the digit and letter keys. */
#include <stdio.h>

void keybd_event(unsigned char vk, unsigned char scan, int flags, int extrainfo)
{
	printf("%s vk=%d scan=%d\n", (flags & 2) ? "release" : "press", vk, scan);
	fflush(stdout);
}

unsigned int MapVirtualKey(unsigned int code, unsigned int type)
{
	static const unsigned char digits[] = { 0x0B, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A };
	static const unsigned char letters[] = {
		0x1E, 0x30, 0x2E, 0x20, 0x12, 0x21, 0x22, 0x23, 0x17, 0x24, 0x25, 0x26, 0x32,
		0x31, 0x18, 0x19, 0x10, 0x13, 0x1F, 0x14, 0x16, 0x2F, 0x11, 0x2D, 0x15, 0x2C
	};
	if (type != 0)
		return 0;
	if (code >= '0' && code <= '9')
		return digits[code - '0'];
	if (code >= 'A' && code <= 'Z')
		return letters[code - 'A'];
	return 0;
}
