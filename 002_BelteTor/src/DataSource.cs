using System;
using System.Runtime.InteropServices;

namespace BelteTor
{
    /// <summary>
    /// P/Invoke wrappers for DataSource.dll. All use Cdecl and record the native last error.
    /// </summary>
    public class DataSource
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegate(IntPtr pParam);

        /// <summary>
        /// A static reference to the delegate keeps it from being garbage-collected while native
        /// code still holds the callback pointer.
        /// </summary>
        public static CallbackDelegate callbackFunc;

        /// <summary>
        /// 初始化OSDDialog
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void InitOsdDialog();

        /// <summary>
        /// 注册FLT驱动
        /// </summary>
        /// <param name="hWnd">窗体句柄</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void RegisterRawInputHook(IntPtr hWnd);

        /// <summary>
        /// 取消注册FLT驱动
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void UnRegisterRawInputHook();

        /// <summary>
        /// 停止拦截
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void StopInterception();

        /// <summary>
        /// 开启拦截
        /// </summary>
        /// <returns> succeed</returns>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool StartInterception();

        /// <summary>
        /// 初始化驱动参数
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void InitInterception();

        /// <summary>
        /// 设置Mouse过滤参数
        /// </summary>
        /// <param name="mouseMove">是否过滤MouseMove数据</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void SetMouseFileter(bool mouseMove);

        /// <summary>
        /// 重置RAW数据结构
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void InitParam();

        /// <summary>
        /// 解析一般raw数据
        /// </summary>
        /// <param name="lParam">raw数据 指针</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int ParseRawInputData(IntPtr lParam, int device);

        /// <summary>
        /// 解析Hid数据
        /// </summary>
        /// <param name="lParam">raw数据 指针</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int ParseRawInputHidData(IntPtr lParam, int device);

        /// <summary>
        /// 屏蔽敲键（windows KEY）
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void BlockHotKeys(IntPtr hwnd, bool block);

        /// <summary>
        /// 敲键被绑定成FN
        /// </summary>
        /// <returns>ture or false</returns>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool IsKyeBindingFn(int keyId, int type);


        /// <summary>
        /// 处理鼠标滚动
        /// singleWheelStep1 滚轮滚动一格时,光标移动的行数 1
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DealWithWheel(byte scroll);


        /// <summary>
        /// 虚拟按键被按下（消息）
        /// data为char，只会使用第一个元素，第二个元素，第三个元素为UINT， 
        /// 第二个元素为 0表示off,1表示on
        /// data第一个元素为按下的键值
        /// </summary>
        /// <param name="data">注意data[0]取值不一样</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void VirtualButtonClick(byte[] data, int devId);

        /// <summary>
        /// 虚拟按键被按下
        /// </summary>
        /// <param name="data">注意data[0]取值不一样,键码，例如0x23 控制按键对应控制值例如0x08</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void VirtualKeyPressed(byte[] data, int devId);

        /// <summary>
        /// 设置MouseVirtrual回调函数
        /// </summary>
        /// <param name="virtualFunc">VirtualFunc_NULL = 0, VirtualFunc_MOUSE_GET_DPI =VirtualFuncType.VIRTUAL_FUNC_MOUSE_GET_DPI,VirtualFunc_MACRO = 1,VirtualFunc_ADD_MOUSE_STACK</param>
        /// <param name="pCallback">回调函数</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void SetMouseVirturalFunction(int virtualFunc, CallbackDelegate pCallback);

        /// <summary>
        /// 设置键盘virtrual回调
        /// </summary>
        /// <param name="virtualFunc"></param>
        /// <param name="pCallback">回调</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void SetKeyboardVirturalFunction(int virtualFunc, CallbackDelegate pCallback);

        /// <summary>
        /// 虚拟键盘滚球数据
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void VirtualMouseWheel(byte data1, byte data2);

        /// <summary>
        /// 设置Hook设备PID，VID，设备名
        /// </summary>
        /// <param name="type">类型，RIDeviceType</param>
        /// <param name="vid">vid</param>
        /// <param name="pid">pid</param>
        /// <param name="paths">设备路径</param>
        /// <param name="phNames">设备名称</param>
        /// <param name="size">设备数量</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void SetHookVidPid(int type, uint vid, uint pid, string[] paths, string[] phNames, int size);

        /// <summary>
        /// 记录在线Dongle设备
        /// </summary>
        /// <param name="type">类型，RIDeviceType type</param>
        /// <param name="vid">vid</param>
        /// <param name="pid">pid</param>
        /// <param name="paths">设备路径</param>
        /// <param name="phNames">设备名称</param>
        /// <param name="size">设备数量</param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void SetDongleVidPid(int type, uint vid, uint pid, string[] paths, string[] phNames, int size);

        /// <summary>
        /// 播放宏
        /// </summary>
        /// <param name="devId"></param>
        /// <param name="keyId"></param>
        /// <param name="macroId"></param>
        /// <param name="pMacro"></param>
        /// <param name="len"></param>
        /// <param name="times"></param>
        /// <param name="mode"></param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void ExcuteMacro(int devId, int keyId, int macroId, IntPtr pMacro, int len, int times, int mode);

        /// <summary>
        /// 停止播放宏
        /// </summary>
        /// <param name="devId"></param>
        /// <param name="keyId"></param>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void StopExcuteMacro(int devId, int keyId);

        /// <summary>
        /// 宏是否正在执行
        /// </summary>
        /// <returns>执行返回true，反之返回false</returns>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool IsMacroRunning(int devId, int keyId);

        /// <summary>
        /// 应用程序退出
        /// </summary>
        [DllImport(@"DataSource.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void TerminateFunction();

    }
}
