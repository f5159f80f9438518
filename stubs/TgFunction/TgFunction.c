/*
 * Stand-in for TgFunction.dll, the native helper that BelteTor.TgFunction P/Invokes. The real
 * helper comes from outside this project and can't be had here; this one carries the exports
 * that the program reaches, doing that work with the Win32 API:
 *   GetAutoLanchMode / SetAutoLanchMode: starting with Windows through the current user's Run
 *     key (0 = off, 1 = on, 2 = on and minimised, which the program reads as the "-min" argument);
 *   SetMousePrecision: the "enhance pointer precision" mouse setting.
 * Built for Windows x64 with MinGW-w64 (stubs/TgFunction/build.sh).
 */
#include <windows.h>
#include <wchar.h>

#define RUN_KEY L"Software\\Microsoft\\Windows\\CurrentVersion\\Run"
#define MIN_ARG L" -min"

__declspec(dllexport) int __cdecl GetAutoLanchMode(const wchar_t *key)
{
    wchar_t value[1024];
    DWORD size = sizeof(value);
    if (RegGetValueW(HKEY_CURRENT_USER, RUN_KEY, key, RRF_RT_REG_SZ, NULL, value, &size) != ERROR_SUCCESS)
        return 0;
    size_t len = wcslen(value), argLen = wcslen(MIN_ARG);
    return (len >= argLen && wcscmp(value + len - argLen, MIN_ARG) == 0) ? 2 : 1;
}

__declspec(dllexport) BOOL __cdecl SetAutoLanchMode(int mode, const wchar_t *key, const wchar_t *path)
{
    HKEY run;
    if (RegOpenKeyExW(HKEY_CURRENT_USER, RUN_KEY, 0, KEY_SET_VALUE, &run) != ERROR_SUCCESS)
        return FALSE;
    LSTATUS status;
    if (mode == 0)
    {
        status = RegDeleteValueW(run, key);
        if (status == ERROR_FILE_NOT_FOUND)
            status = ERROR_SUCCESS;
    }
    else
    {
        wchar_t value[1024];
        _snwprintf(value, 1024, L"\"%ls\"%ls", path, mode == 2 ? MIN_ARG : L"");
        value[1023] = 0;
        status = RegSetValueExW(run, key, 0, REG_SZ, (const BYTE *)value, (DWORD)((wcslen(value) + 1) * sizeof(wchar_t)));
    }
    RegCloseKey(run);
    return status == ERROR_SUCCESS;
}

__declspec(dllexport) BOOL __cdecl SetMousePrecision(BOOL bSet)
{
    int mouse[3];
    if (!SystemParametersInfoW(SPI_GETMOUSE, 0, mouse, 0))
        return FALSE;
    mouse[2] = bSet ? 1 : 0;
    return SystemParametersInfoW(SPI_SETMOUSE, 0, mouse, SPIF_SENDCHANGE);
}
