/*
 * Stand-in for the native renderer nhBriveriaU7CamoSMDisplayClient.dll that NhSMConfig's
 * SonicMapperDisplay imports (cdecl entry points, each returning a pointer-sized value). The real
 * one draws the sonic mapper into the window it is given; this one draws nothing there. From Start
 * until Stop it hands the config window a frame at each call: Bgra32 pixels of one plain colour
 * that changes from one frame to the next, at the size SetTarget received. Before Start and after
 * Stop it reports 0 bytes, and the window's image stays as it was.
 * The build of NhSMConfig makes it (32-bit, as NhSMConfig.exe runs):
 * i686-w64-mingw32-gcc -shared -static-libgcc -o bin/nhBriveriaU7CamoSMDisplayClient.dll SMDisplayClient.c
 */
#include <stdint.h>

#define SMDISPLAY_API __declspec(dllexport) intptr_t __cdecl

static void *s_hWnd = 0;
static void *s_parentHWnd = 0;
static int s_width = 0;
static int s_height = 0;
static int s_started = 0;
static uint32_t s_frame = 0;

SMDISPLAY_API Init(void)
{
    s_started = 0;
    return 0;
}

SMDISPLAY_API Start(void)
{
    s_started = 1;
    return 0;
}

SMDISPLAY_API Stop(void)
{
    s_started = 0;
    return 0;
}

/* Nothing is drawn, so there is nothing to repaint. */
SMDISPLAY_API OnPaint(void)
{
    return 0;
}

SMDISPLAY_API SetTarget(void *hWnd, void *parentHWnd, int width, int height)
{
    s_hWnd = hWnd;
    s_parentHWnd = parentHWnd;
    /* The window sends its image's laid-out size, 0 x 0 while that image has no source yet; the
       frame then takes the size of the bitmap it copies into, its 300 x 300 display border. */
    s_width = (width > 0 && height > 0) ? width : 300;
    s_height = (width > 0 && height > 0) ? height : 300;
    return 0;
}

/* pImageData holds GetCurrentImageBytes bytes; each call fills it with the next colour. */
SMDISPLAY_API GetCurrentImage(int *puWidth, int *puHeight, void *pImageData)
{
    uint32_t *pixels = (uint32_t *)pImageData;
    uint32_t colour;
    int i;

    if (!s_started)
    {
        *puWidth = 0;
        *puHeight = 0;
        return 0;
    }
    s_frame++;
    /* 0xAARRGGBB, stored as the B, G, R, A bytes of Bgra32; opaque. */
    colour = 0xFF000000u | ((s_frame * 5u) & 0xFFu) << 16 | ((s_frame * 3u) & 0xFFu) << 8 | (s_frame & 0xFFu);
    for (i = 0; i < s_width * s_height; i++)
    {
        pixels[i] = colour;
    }
    *puWidth = s_width;
    *puHeight = s_height;
    return 0;
}

SMDISPLAY_API GetCurrentImageBytes(int *puBytes)
{
    *puBytes = s_started ? s_width * s_height * 4 : 0;
    return 0;
}
