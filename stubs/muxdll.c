/* Stand-in for muxdll.dll, built as libmuxdll.so: only Mp4FormatType, which FrmExport calls.
   Mp4FormatType(path) is 1 where the file's ftyp major brand is "f4v ", else 0. */
#include <stdio.h>
#include <string.h>

int Mp4FormatType(const char *fileName)
{
	char head[12];
	FILE *f = fopen(fileName, "rb");
	if (f == NULL)
		return 0;
	size_t n = fread(head, 1, sizeof head, f);
	fclose(f);
	return n == sizeof head && memcmp(head + 4, "ftyp", 4) == 0 && memcmp(head + 8, "f4v ", 4) == 0;
}
