/*
 * Base class for label view models. It holds bindable identity, text, enabled and visibility
 * state, plus plain fields for position, size, function id and data bytes. Properties raise change
 * notifications through NotificationBase.SetValue, while the public fields raise none. Index and
 * IsCustom also update ID and ShowCustomIcon, and Compare checks equality by key identity and
 * function bytes.
 */
using System;
using System.Windows;
using ToolLibrary;

namespace BelteTor
{
    public class LabelParamBase : NotificationBase
    {
        public int PosX, PosY, Width, Height;

        public double Left, Top, Right, Bottom;

        /// <summary>
        /// Setting IsCustom to false already makes ShowCustomIcon Hidden, and the explicit
        /// assignment after it gives the same value.
        /// </summary>
        public LabelParamBase()
        {
            this.ID = 0;
            this.PosX = 0;
            this.PosY = 0;
            this.Left = 0.0d;
            this.Top = 0.0d;
            this.Content = "";
            this.IsCustom = false;
            this.IsEnabled = true;
            this.ShowCustomIcon = Visibility.Hidden;
            this.IsVisiblity = Visibility.Visible;
        }

        private int _id;
        public int ID
        {
            get => _id;
            set => base.SetValue<int>(ref _id, value);
        }
        private int _keyId;
        public int KeyId
        {
            get => _keyId;
            set => base.SetValue<int>(ref _keyId, value);
        }

        private string _index;
        public string Index
        {
            get => _index;
            // Stores the string, then parses it into ID. A null or non-numeric value makes
            // int.Parse throw after Index already holds the new string, which leaves ID at its old
            // value. Example: "7" sets ID to 7.
            set {
                base.SetValue<string>(ref _index, value, true);
                ID = int.Parse(value);
            }
        }


        private string _content;
        public string Content
        {
            get => _content;
            set => base.SetValue<string>(ref _content, value);
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            // Raises a change notification, so bindings follow IsEnabled as it changes.
            set => base.SetValue<bool>(ref _isEnabled, value);
        }

        private bool _isCustom;
        public bool IsCustom
        {
            get => _isCustom;
            // ShowCustomIcon follows IsCustom: true gives Visible and false gives Hidden, so the
            // icon keeps its layout space.
            set {
                base.SetValue<bool>(ref _isCustom, value, true);
                this.ShowCustomIcon = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private Visibility _isVisiblity;
        public Visibility IsVisiblity
        {
            get => _isVisiblity;
            set => base.SetValue<Visibility>(ref _isVisiblity, value);
        }

        private Visibility _showCustomIcon;
        public Visibility ShowCustomIcon
        {
            get => _showCustomIcon;
            set => base.SetValue<Visibility>(ref _showCustomIcon, value);
        }


        private string _disableTip;
        public string DisableTip
        {
            get => _disableTip;
            set => base.SetValue<string>(ref _disableTip, value);
        }

        private string _toolTipUnstorability;
        public string ToolTipUnstorability
        {
            get => _toolTipUnstorability;
            set => base.SetValue<string>(ref _toolTipUnstorability, value);
        }

        private string _toolTipTurbo;
        public string ToolTipTurbo
        {
            get => _toolTipTurbo;
            set => base.SetValue<string>(ref _toolTipTurbo, value);
        }

        /// <summary>
        ///  function ID
        /// </summary>
        public byte FunctionId;
        /// <summary>
        /// 参数具体值  
        /// </summary>
        public byte[] Data;
        //是否Win锁定功能标志
        public bool IsLockWin = false;
                
        /// <summary>
        /// Sets ID, size, text, position and IsCustom, and through IsCustom also ShowCustomIcon.
        /// Width, Height, Left and Top are fields and raise no notification.
        /// </summary>
        public virtual void SetButtonlParam(int id, string content, int width, int height, double left, double top, bool isCustom)
        {
            this.ID = id;
            this.Width = width;
            this.Height = height;
            this.Content = content;
            this.Left = left;
            this.Top = top;
            this.IsCustom = isCustom;
        }

        /// <summary>
        /// 判断是否相同
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual bool Compare(KeyLabelParam param)
        {
            // Equal when ID, KeyId and FunctionId match and DeviceBase.EqualsBytes accepts the two
            // Data arrays; Content, position and visibility are not compared. A null param throws
            // NullReferenceException.
            return param.ID == this.ID 
                && param.KeyId== this.KeyId 
                && param.FunctionId == this.FunctionId 
                && DeviceBase.EqualsBytes(param.Data, this.Data) ;
        }
    }
}
