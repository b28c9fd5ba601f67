/*
 * Stand-in for the native renderer nhBriveriaU7CamoSMDisplayClient.dll that NhSMConfig's
 * SonicMapperDisplay imports (cdecl entry points, each returning a pointer-sized value). The real
 * one draws the sonic mapper into the window it is given; this one keeps that target and never
 * has a frame: GetCurrentImageBytes reports 0 bytes, so the config window loads, polls and closes
 * as it does with the renderer, and its image stays blank.
 * Build (32-bit, as NhSMConfig.exe runs): i686-w64-mingw32-gcc -shared -static-libgcc -o bin/nhBriveriaU7CamoSMDisplayClient.dll SMDisplayClient.c
 */
#include <stdint.h>

#define SMDISPLAY_API __declspec(dllexport) intptr_t __cdecl

static void *s_hWnd = 0;
static void *s_parentHWnd = 0;
static int s_width = 0;
static int s_height = 0;
static int s_started = 0;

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
    s_width = width;
    s_height = height;
    return 0;
}

/* No frame: an empty image, and pImageData is left untouched. */
SMDISPLAY_API GetCurrentImage(int *puWidth, int *puHeight, void *pImageData)
{
    *puWidth = 0;
    *puHeight = 0;
    return 0;
}

SMDISPLAY_API GetCurrentImageBytes(int *puBytes)
{
    *puBytes = 0;
    return 0;
}
