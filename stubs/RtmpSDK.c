/* Stand-in for RtmpSDK.dll and the media server (FMS) behind it, built as libRtmpSDK.so: only the members
   that FrmExport calls. The server's streams folder is the one that the FMS_STREAMS variable names;
   GetStreamLength2 answers "L,mp4:NAME,SECONDS" through the message callback, SECONDS read from the
   mvhd box (duration / timescale) of FMS_STREAMS/NAME, 0 where the file or its mvhd is missing. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef int (*MsgCallBack)(const char *msg);

typedef struct
{
	int connected;
	MsgCallBack callBack;
} ConnInfo;

void *RtmpSDK_CreateConnInfo(void)
{
	return calloc(1, sizeof(ConnInfo));
}

int RtmpSDK_ReleaseConnInfo(ConnInfo *conn)
{
	free(conn);
	return 0;
}

/* Connects where FMS_STREAMS names a folder: 1, else 0 */
int RtmpSDK_ConnectAdmin(ConnInfo *conn, const char *url, const char *loginName, const char *pswd)
{
	const char *streams = getenv("FMS_STREAMS");
	struct stat st;
	conn->connected = streams != NULL && stat(streams, &st) == 0 && S_ISDIR(st.st_mode);
	return conn->connected;
}

int RtmpSDK_SetMsgCallBack(ConnInfo *conn, MsgCallBack fcb)
{
	conn->callBack = fcb;
	return 0;
}

int RtmpSDK_GetConnState(ConnInfo *conn)
{
	return conn->connected;
}

static unsigned long long ReadBE(FILE *f, int bytes)
{
	unsigned long long value = 0;
	while (bytes-- > 0)
		value = (value << 8) | (unsigned char)fgetc(f);
	return value;
}

/* Seconds of a stream: duration / timescale of its moov/mvhd box, 0 where there is none */
static double StreamLength(FILE *f)
{
	unsigned long long pos = 0, end = (unsigned long long)-1;
	char type[4];
	while (pos + 8 <= end && fseek(f, (long)pos, SEEK_SET) == 0)
	{
		unsigned long long size = ReadBE(f, 4);
		unsigned long long header = 8;
		if (fread(type, 1, 4, f) != 4)
			break;
		if (size == 1)
		{
			size = ReadBE(f, 8);
			header = 16;
		}
		if (memcmp(type, "moov", 4) == 0)
		{
			end = pos + size;
			pos += header;
			continue;
		}
		if (memcmp(type, "mvhd", 4) == 0)
		{
			int version = (int)ReadBE(f, 4) >> 24;
			ReadBE(f, version == 1 ? 16 : 8);
			unsigned long long timescale = ReadBE(f, 4);
			unsigned long long duration = ReadBE(f, version == 1 ? 8 : 4);
			return timescale ? (double)duration / timescale : 0;
		}
		if (size < header)
			break;
		pos += size;
	}
	return 0;
}

int RtmpSDK_CallServer(ConnInfo *conn, char **msg, int nParams)
{
	if (!conn->connected || nParams < 2 || strcmp(msg[0], "GetStreamLength2") != 0)
		return 0;
	const char *name = strncmp(msg[1], "mp4:", 4) == 0 ? msg[1] + 4 : msg[1];
	char path[4096], answer[4200];
	double seconds = 0;
	snprintf(path, sizeof path, "%s/%s", getenv("FMS_STREAMS"), name);
	FILE *f = fopen(path, "rb");
	if (f != NULL)
	{
		seconds = StreamLength(f);
		fclose(f);
	}
	snprintf(answer, sizeof answer, "L,%s,%g", msg[1], seconds);
	if (conn->callBack != NULL)
		conn->callBack(answer);
	return 1;
}
