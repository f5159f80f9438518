/*
 * Windows helpers for screen capture, image scaling and reading two system settings. The screen is
 * grabbed three ways: GDI+ copying of the primary screen size, GDI+ copying of the whole virtual
 * desktop across monitors, and raw user32/gdi32 calls that BitBlt into a memory device context.
 * ResizeImage and GetScreenSnapshot turn any exception into null, GetScreenSnapshot2 returns null
 * only for an empty virtual screen, and GetDesktopImage only when the bitmap cannot be created.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BelteTor
{
    public class GdiPlus
    {
        public const int SM_CXSCREEN = 0;
        public const int SM_CYSCREEN = 1;
        /// <summary>
        /// Same as 0x00CC0020, the raster operation that copies source pixels unchanged.
        /// </summary>
        public const int SRCCOPY = 13369376; /* Screen-capture blt */
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetDC(IntPtr ptr);
        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(Int32 ptr);
        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr DeleteDC(IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr DeleteObject(IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSource, int xSrc, int ySrc, int RasterOp);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);
        /// <summary>
        /// Stretches the whole source onto a newW by newH bitmap with high-quality interpolation,
        /// so the shape changes if the ratio differs: 200x100 to 50x50 squashes the width by 4 but
        /// the height only by 2. A zero or negative size throws inside and gives null.
        /// </summary>
        public static Bitmap ResizeImage(Bitmap bmp, int newW, int newH, int Mode)
        {
            try
            {
                Bitmap b = new Bitmap(newW, newH);
                Graphics g = Graphics.FromImage(b);

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                g.Dispose();

                return b;
            }
            catch
            {
                return null;
            }
        }

        /*  Declare Windows procedure  */
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool SystemParametersInfo
            (int uAction, int uParam, ref bool lpvParam, int flags);

        //获取系统是否正在处理屏幕保护程序
        private const int SPI_GETSCREENSAVERRUNNING = 114;
        public static bool IsScreenSaverRunning()
        {
            // Starts false, so the result stays false if the system call writes nothing.
            bool isRunning = false;
            SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref isRunning, 0);
            return isRunning;
        }

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool SystemParametersInfo
            (int uAction, int uParam, [In, Out] int[] lpvParam, int flags);

        private const int SPI_GETMOUSE = 0x0003;
        /// <summary>
        /// Whether "enhance pointer precision" is on: the third value SPI_GETMOUSE fills is the
        /// acceleration flag. Returns false if the system call fails.
        /// </summary>
        public static bool IsMousePrecisionOn()
        {
            // SPI_GETMOUSE writes three ints, so the array needs at least three slots.
            int[] mouse = new int[3];
            SystemParametersInfo(SPI_GETMOUSE, 0, mouse, 0);
            return mouse[2] != 0;
        }

        public static Bitmap GetScreenSnapshot()
        {
            try
            {
                Bitmap myImage = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
                using (Graphics g = Graphics.FromImage(myImage))
                {
                    // Copies an area the size of the first screen, taken from the desktop origin
                    // (0,0), into the bitmap's top-left corner.
                    g.CopyFromScreen(new Point(0, 0), new Point(0, 0), Screen.AllScreens[0].Bounds.Size);
                    g.Dispose();
                }   
                return myImage;
            }
            catch (Exception)
            {
                return null;
            }
        }



        public static Bitmap GetScreenSnapshot2()
        {
            // VirtualScreen spans all monitors and can start at negative coordinates; copying from
            // bounds.X, bounds.Y to 0,0 shifts the picture into the bitmap. Example: monitors from
            // x -1920 to 1920 give a 3840-wide bitmap whose column 0 is screen x -1920.
            Rectangle bounds = SystemInformation.VirtualScreen;
            if (bounds.Width == 0 || bounds.Height == 0)
            {
                return null;
            }
            Bitmap image = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppRgb);
            if (image != null)
            {
                using (Graphics gfx = Graphics.FromImage(image))
                {
                    if (gfx != null)
                    {
                        gfx.CopyFromScreen(bounds.X, bounds.Y, 0, 0, bounds.Size, CopyPixelOperation.SourceCopy);
                    }
                    else
                        DeviceBase.DebugString(string.Format("Graphics g={0}", gfx));
                }
            }

            return image;

        }

        /// <summary>
        /// Sequential layout matching the Win32 SIZE struct, used here as a width and height pair.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public Int32 cx;
            public Int32 cy;
        }

        // 获取桌面图像
        public static Bitmap GetDesktopImage()
        {
            //获取桌面句柄后创建一个设备描述表
            IntPtr desktopDC;
            // The desktop DC is the BitBlt source, and a compatible memory DC with a compatible
            // bitmap selected into it is the target.
            desktopDC = GetDC(GetDesktopWindow());

            IntPtr ptrMemDC;
            ptrMemDC = CreateCompatibleDC(desktopDC);

            SIZE size1;
            // These metrics give the primary monitor's size, so only that area is copied.
            size1.cx = GetSystemMetrics(SM_CXSCREEN);
            size1.cy = GetSystemMetrics(SM_CYSCREEN);

            IntPtr ptrDesktopBitmap;
            ptrDesktopBitmap = CreateCompatibleBitmap(desktopDC, size1.cx, size1.cy);
            if (ptrDesktopBitmap != IntPtr.Zero)
            {
                IntPtr ptrOldBmp;
                ptrOldBmp = SelectObject(ptrMemDC, ptrDesktopBitmap);
                BitBlt(ptrMemDC, 0, 0, size1.cx, size1.cy, desktopDC, 0, 0, SRCCOPY);
                // Selecting the old bitmap back frees the desktop bitmap from the memory DC before
                // the DC is deleted. FromHbitmap copies the pixels into a managed Bitmap, so the
                // GDI handle can then be deleted.
                SelectObject(ptrMemDC, ptrOldBmp);
                DeleteDC(ptrMemDC);
                ReleaseDC(GetDesktopWindow(), desktopDC);
                Bitmap bmp = System.Drawing.Image.FromHbitmap(ptrDesktopBitmap);
                DeleteObject(ptrDesktopBitmap);
                GC.Collect();
                return bmp;
            }
            else
                return null;
        }



    }
}
