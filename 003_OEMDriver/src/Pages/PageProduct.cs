/*
 * Abstract base for product pages that show a device's key buttons. Derived pages implement the
 * mode, function and button refresh hooks, and they call InitParam to store the window and device.
 * Click and mouse enter and leave handlers are shared through static delegate fields.
 * checkFunction compares the current profile's normal and Fn button settings with the device's
 * default profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OEMDriver.Pages
{
    public abstract class PageProduct : System.Windows.Controls.Page
    {
        public enum PAGE_MODE
        {
            Normal = 0,
            Fn,             // fn
            Gesture,        // 手势
        }

        /// <summary>
        /// These delegate fields are static, so one handler is shared by every PageProduct
        /// instance, and assigning it from one page replaces it for all pages.
        /// </summary>
        public static ButtonClickEvent keyButtonClick;
        public static ButtonMouseEnterLeaveEvent ButtonMouseEnter;
        public static ButtonMouseEnterLeaveEvent ButtonMouseLeave;
        protected BelteTor.DeviceBase _currentDevice;
        protected MainWindow _mainWindow;

        public abstract void FnModeChanged(PAGE_MODE mode);
        public abstract void FunctionChanged<T>(T param);
        public abstract void SetKeyButtonState(int id);
        public abstract void InitButtonInfo<T>(T device);
        public abstract void RefreshButtonInfo<T>(T device);
        public abstract void RefreshLabel<T>(T device);

        public PageProduct()
        {
        }

        protected void InitParam(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            _mainWindow = mainWindow;
            _currentDevice = device;
        }

        /// <summary>
        /// Compares entries by position, pairing entry i with default entry i, and only walks a
        /// list whose count equals its default's. It returns false at the first differing entry.
        /// InitParam must have run first, because _currentDevice is dereferenced directly.
        /// </summary>
        public virtual bool checkFunction()
        {
            bool result = true;

            List<BelteTor.ProfileKeyButtonParam> normalParam = _currentDevice.CurrentProfile.ButtonsParam;
            List<BelteTor.ProfileKeyButtonParam> fnParam = _currentDevice.CurrentProfile.FnButtonsParam;
            List<BelteTor.ProfileKeyButtonParam> normalParamDef = _currentDevice.ProfileDefalut.ButtonsParam;
            List<BelteTor.ProfileKeyButtonParam> fnParamDef = _currentDevice.ProfileDefalut.FnButtonsParam;

            // normal
            if (normalParam.Count == normalParamDef.Count)
            {
                for (int i = 0; i < normalParam.Count; i++)
                {
                    if (!normalParam[i].Compare(normalParamDef[i]))
                    {
                        result = false;
                        break;
                    }
                }
            }

            // Once a normal entry differs, the Fn comparison is skipped.
            if (!result)
            {
                return result;
            }

            // fn
            if (fnParam.Count == fnParamDef.Count)
            {
                for (int i = 0; i < fnParam.Count; i++)
                {
                    if (!fnParam[i].Compare(fnParamDef[i]))
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        public delegate void ButtonClickEvent(object sender, System.Windows.RoutedEventArgs e);

        public delegate void ButtonMouseEnterLeaveEvent(object sender, System.Windows.Input.MouseEventArgs e);
    }
}
