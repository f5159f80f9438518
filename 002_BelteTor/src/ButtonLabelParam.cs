/*
 * Holds the bindable layout and styling of one button label: a text box, a leader line of up to
 * three points, a large and a small point ellipse with a border ring, three state images and theme
 * colours. SetButtonlParam copies geometry from a ButtonLablePosition, SetTheme picks a colour
 * set, and SetGestureImage picks images. The available text width is shared state: it is the
 * maximum label width minus the turbo icon width. It is recomputed whenever either part changes,
 * so SetButtonlParam and ShowTurbo can be called in either order and still give the same
 * TextMaxWidth.
 */
using System.Windows;
using System.Windows.Controls;
using UiLibrary;

namespace BelteTor
{
    /// <summary>
    /// Most properties go through the base SetValue helper. Left, Top, Width and Height are plain
    /// fields inherited from LabelParamBase, so assigning them raises no change notification.
    /// </summary>
    public class ButtonLabelParam : LabelParamBase
    {
        /// <summary>
        /// The base constructor runs first. These colours are the same values SetTheme uses for
        /// Dark, and the 200 by 100 size stays until SetButtonlParam overwrites it.
        /// </summary>
        public ButtonLabelParam()
        {
            this.FontColor = "#FFFFFF";
            this.LineColor = "#848484";
            this.PointColor = "#FFFFFF";
            this.Width = 200;
            this.Height = 100;
        }

        /// <summary>
        /// Copies every position value from posParam into the bindable properties; TextRight,
        /// TextBottom, colours and images are not touched. A null posParam throws
        /// NullReferenceException on the first read.
        /// </summary>
        public virtual void SetButtonlParam(ButtonLablePosition posParam)
        {
            ID = posParam.ID;
            Left = posParam.LabelRect.Left;
            Top = posParam.LabelRect.Top;
            // LabelRect holds doubles but Width and Height are int fields, so the cast truncates:
            // a width of 120.8 becomes 120.
            Width = (int)posParam.LabelRect.Width;
            Height = (int)posParam.LabelRect.Height;
            TextAlign = posParam.TextAlign;
            TextLeft = posParam.TextPoint.X;
            TextTop = posParam.TextPoint.Y;
            // Setting the big ellipse position and size here also moves the border ring, through
            // the setters further down.
            EllipseBigX = posParam.BigPoint.X;
            EllipseBigY = posParam.BigPoint.Y;
            EllipseSmallX = posParam.SmallPoint.X;
            EllipseSmallY = posParam.SmallPoint.Y;
            EllipseBigWidth = posParam.BigPointSize.Width;
            EllipseBigHeight = posParam.BigPointSize.Height;
            EllipseSmallWidth = posParam.SmallPointSize.Width;
            EllipseSmallHeight = posParam.SmallPointSize.Height;
            // A null LinePoints, or any length other than 2 or 3, leaves all six line coordinates
            // at their previous values.
            if (posParam.LinePoints != null)
            {
                var cnt = posParam.LinePoints.Length;
                if (cnt == 2)
                {
                    // With two points the middle point sits on the start, so the three-point line
                    // draws as one straight segment from point 0 to point 1.
                    LineStartX = LineMiddleX = posParam.LinePoints[0].X;
                    LineStartY = LineMiddleY = posParam.LinePoints[0].Y;
                    LineEndX = posParam.LinePoints[1].X;
                    LineEndY = posParam.LinePoints[1].Y;
                }
                else if (cnt == 3)
                {
                    // With three points the line bends at point 1; the middle values assigned
                    // together with the start here are replaced two lines below.
                    LineStartX = LineMiddleX = posParam.LinePoints[0].X;
                    LineStartY = LineMiddleY = posParam.LinePoints[0].Y;
                    LineMiddleX = posParam.LinePoints[1].X;
                    LineMiddleY = posParam.LinePoints[1].Y;
                    LineEndX = posParam.LinePoints[2].X;
                    LineEndY = posParam.LinePoints[2].Y;
                }
            }
            // Keeps the full width so ImgWidthTurbo can recompute it later. Example: MaxLableWidth
            // 100 with ShowTurbo Visible gives ImgWidthTurbo 20 and TextMaxWidth 80; without the
            // turbo icon TextMaxWidth is 100.
            _textMaxValue = posParam.MaxLableWidth;
            TextMaxWidth = _textMaxValue - ImgWidthTurbo;
        }



        /// <summary>
        /// Image paths for the normal, hover and selected states, normally set together by one of
        /// the SetGestureImage overloads.
        /// </summary>
        private string _imgNormal;
        public string ImgNormal
        {
            get => _imgNormal;
            set => base.SetValue<string>(ref _imgNormal, value);
        }

        private string _imgHover;
        public string ImgHover
        {
            get => _imgHover;
            set => base.SetValue<string>(ref _imgHover, value);
        }

        private string _imgSelected;
        public string ImgSelected
        {
            get => _imgSelected;
            set => base.SetValue<string>(ref _imgSelected, value);
        }

        /// <summary>
        /// Width reserved for the turbo icon, which is subtracted from the label's maximum text
        /// width.
        /// </summary>
        private int _imgWidthTurbo;
        public int ImgWidthTurbo
        {
            get => _imgWidthTurbo;
            set
            {
                if (value != _imgWidthTurbo)
                {
                    // Recomputed from _textMaxValue rather than from the current TextMaxWidth, so
                    // repeated changes do not accumulate. Before SetButtonlParam has run,
                    // _textMaxValue is 0, so a width of 20 gives -20 until SetButtonlParam
                    // recomputes it.
                    this.TextMaxWidth = this._textMaxValue - value;
                    _imgWidthTurbo = value;
                    base.NotifyPropertyChanged("ImgWidthTurbo");
                }
            }
        }

        private Visibility _showTurbo;
        public Visibility ShowTurbo
        {
            get => _showTurbo;
            set
            {
                // A shown turbo icon reserves 20 pixels and Hidden or Collapsed reserve none.
                // This runs even when ShowTurbo is unchanged.
                ImgWidthTurbo = value == Visibility.Visible ? 20 : 0;
                if (value != _showTurbo) { _showTurbo = value; NotifyPropertyChanged("ShowTurbo"); }
            }
        }

        private string _fontColor;
        public string FontColor
        {
            get => _fontColor;
            set => base.SetValue<string>(ref _fontColor, value);
        }

        private string _lineColor;
        public string LineColor
        {
            get => _lineColor;
            set => base.SetValue<string>(ref _lineColor, value);
        }

        private string _pointColor;
        public string PointColor
        {
            get => _pointColor;
            set => base.SetValue<string>(ref _pointColor, value);
        }

        private string _toolTipForground;
        public string ToolTipForground
        {
            get => _toolTipForground;
            set => base.SetValue<string>(ref _toolTipForground, value);
        }

        private string _toolTipBackground;
        public string ToolTipBackground
        {
            get => _toolTipBackground;
            set => base.SetValue<string>(ref _toolTipBackground, value);
        }

        private HorizontalAlignment _textAlign;
        public HorizontalAlignment TextAlign
        {
            get => _textAlign;
            set => base.SetValue<HorizontalAlignment>(ref _textAlign, value);
        }

        private double _textLeft;
        public double TextLeft
        {
            get => _textLeft;
            set => base.SetValue<double>(ref _textLeft, value);
        }

        /// <summary>
        /// The unreduced width taken from ButtonLablePosition.MaxLableWidth. It has no property and
        /// changes only in SetButtonlParam.
        /// </summary>
        private double _textMaxValue;
        private double _textMaxWidth;
        public double TextMaxWidth
        {
            get => _textMaxWidth;
            set => base.SetValue<double>(ref _textMaxWidth, value);
        }

        private double _textTop;
        public double TextTop
        {
            get => _textTop;
            set => base.SetValue<double>(ref _textTop, value);
        }

        private double _textRight;
        public double TextRight
        {
            get => _textRight;
            set => base.SetValue<double>(ref _textRight, value);
        }

        private double _textBottom;
        public double TextBottom
        {
            get => _textBottom;
            set => base.SetValue<double>(ref _textBottom, value);
        }

        private double _lineStartX;
        public double LineStartX
        {
            get => _lineStartX;
            set => base.SetValue<double>(ref _lineStartX, value);
        }

        private double _lineStartY;
        public double LineStartY
        {
            get => _lineStartY;
            set => base.SetValue<double>(ref _lineStartY, value);
        }

        private double _lineMiddleX;
        public double LineMiddleX
        {
            get => _lineMiddleX;
            set => base.SetValue<double>(ref _lineMiddleX, value);
        }

        private double _lineMiddleY;
        public double LineMiddleY
        {
            get => _lineMiddleY;
            set => base.SetValue<double>(ref _lineMiddleY, value);
        }

        private double _lineEndX;
        public double LineEndX
        {
            get => _lineEndX;
            set => base.SetValue<double>(ref _lineEndX, value);
        }

        private double _lineEndY;
        public double LineEndY
        {
            get => _lineEndY;
            set => base.SetValue<double>(ref _lineEndY, value);
        }
        private double _ellipseBigX;
        public double EllipseBigX
        {
            get => _ellipseBigX;
            set {
                // Unlike the SetValue-based properties, the four big-ellipse setters store and
                // notify without comparing old and new values, and each one also moves the border
                // ring.
                _ellipseBigX = value;
                // The border sits one pixel up and left of the big ellipse and, being 2 larger in
                // width and height, extends one pixel past its far edges. For example, a big
                // ellipse at (50, 30) sized 10 by 10 gets a border at (49, 29) sized 12 by 12.
                EllipseBorderX = value - 1;
                NotifyPropertyChanged("EllipseBigX");
                }
        }

        private double _ellipseBigY;
        public double EllipseBigY
        {
            get => _ellipseBigY;
            set {
                _ellipseBigY = value;
                EllipseBorderY = value - 1;
                NotifyPropertyChanged("EllipseBigY");
                }
        }

        private double _ellipseBigWidth;
        public double EllipseBigWidth
        {
            get => _ellipseBigWidth;
            set {
                _ellipseBigWidth = value;
                EllipseBorderWidth = value + 2;
                NotifyPropertyChanged("EllipseBigWidth");
                }
        }

        private double _ellipseBigHeight;
        public double EllipseBigHeight
        {
            get => _ellipseBigHeight;
            set {
                _ellipseBigHeight = value;
                EllipseBorderHeight = value + 2;
                NotifyPropertyChanged("EllipseBigHeight");
                }
        }
        private double _ellipseSmallX;
        public double EllipseSmallX
        {
            get => _ellipseSmallX;
            set => base.SetValue<double>(ref _ellipseSmallX, value);
        }

        private double _ellipseSmallY;
        public double EllipseSmallY
        {
            get => _ellipseSmallY;
            set => base.SetValue<double>(ref _ellipseSmallY, value);
        }

        private double _ellipseSmallWidth;
        public double EllipseSmallWidth
        {
            get => _ellipseSmallWidth;
            set => base.SetValue<double>(ref _ellipseSmallWidth, value);
        }

        private double _ellipseSmallHeight;
        public double EllipseSmallHeight
        {
            get => _ellipseSmallHeight;
            set => base.SetValue<double>(ref _ellipseSmallHeight, value);
        }

        /// <summary>
        /// Visibility of the border ring. SetButtonlParam and the ellipse setters never change it,
        /// and its default value is Visibility.Visible.
        /// </summary>
        public Visibility _ellipseBorder;
        public Visibility ellipseBorder
        {
            get => _ellipseBorder;
            set => base.SetValue<Visibility>(ref _ellipseBorder, value);
        }
        
        private double _ellipseBorderX;
        public double EllipseBorderX
        {
            get => _ellipseBorderX;
            set => base.SetValue<double>(ref _ellipseBorderX, value);
        }

        private double _ellipseBorderY;
        public double EllipseBorderY
        {
            get => _ellipseBorderY;
            set => base.SetValue<double>(ref _ellipseBorderY, value);
        }

        private double _ellipseBorderWidth;
        public double EllipseBorderWidth
        {
            get => _ellipseBorderWidth;
            set => base.SetValue<double>(ref _ellipseBorderWidth, value);
        }

        private double _ellipseBorderHeight;
        public double EllipseBorderHeight
        {
            get => _ellipseBorderHeight;
            set => base.SetValue<double>(ref _ellipseBorderHeight, value);
        }

        /// <summary>
        /// Any theme other than Dark gets the light palette. Images are not changed here;
        /// SetGestureImage picks them.
        /// </summary>
        public void SetTheme(ThemeColorIndex theme)
        {
            if (theme == ThemeColorIndex.Dark)
            {
                this.FontColor = "#FFFFFF";
                this.LineColor = "#848484";
                this.PointColor = "#FFFFFF";
                this.ToolTipForground = "#FFFFFF";
                this.ToolTipBackground = "#A0A0A0";
            }
            else
            {
                this.FontColor = "#000000";
                this.LineColor = "#808080";
                this.PointColor = "#C0C0C0";
                this.ToolTipForground = "#000000";
                this.ToolTipBackground = "#2B2B2B";
            }
        }

        /// <summary>
        /// Only the four cursor buttons have built-in images, so any other id leaves all three
        /// paths as they were. Hover and selected images are the same in both themes; only the
        /// normal image follows the theme.
        /// </summary>
        public void SetGestureImage(ButtonIndex id, ThemeColorIndex theme)
        {
            switch (id)
            {
                case ButtonIndex.CursorLeft:
                    if (theme == ThemeColorIndex.Dark)
                    {
                        this.ImgNormal = "/Images/Gesture/left_white.png";
                        this.ImgHover = "/Images/Gesture/left_purple.png";
                        this.ImgSelected = "/Images/Gesture/left_yellow.png";
                    }
                    else
                    {
                        this.ImgNormal = "/Images/Gesture/left_gray.png";
                        this.ImgHover = "/Images/Gesture/left_purple.png";
                        this.ImgSelected = "/Images/Gesture/left_yellow.png";
                    }
                    break;
                case ButtonIndex.CursorRight:
                    if (theme == ThemeColorIndex.Dark)
                    {
                        this.ImgNormal = "/Images/Gesture/right_white.png";
                        this.ImgHover = "/Images/Gesture/right_purple.png";
                        this.ImgSelected = "/Images/Gesture/right_yellow.png";
                    }
                    else
                    {
                        this.ImgNormal = "/Images/Gesture/right_gray.png";
                        this.ImgHover = "/Images/Gesture/right_purple.png";
                        this.ImgSelected = "/Images/Gesture/right_yellow.png";
                    }
                    break;
                case ButtonIndex.CursorUp:
                    if (theme == ThemeColorIndex.Dark)
                    {
                        this.ImgNormal = "/Images/Gesture/up_white.png";
                        this.ImgHover = "/Images/Gesture/up_purple.png";
                        this.ImgSelected = "/Images/Gesture/up_yellow.png";
                    }
                    else
                    {
                        this.ImgNormal = "/Images/Gesture/up_gray.png";
                        this.ImgHover = "/Images/Gesture/up_purple.png";
                        this.ImgSelected = "/Images/Gesture/up_yellow.png";
                    }
                    break;
                case ButtonIndex.CursorDown:
                    if (theme == ThemeColorIndex.Dark)
                    {
                        this.ImgNormal = "/Images/Gesture/down_white.png";
                        this.ImgHover = "/Images/Gesture/down_Purple.png";
                        this.ImgSelected = "/Images/Gesture/down_yellow.png";
                    }
                    else
                    {
                        this.ImgNormal = "/Images/Gesture/down_gray.png";
                        this.ImgHover = "/Images/Gesture/down_Purple.png";
                        this.ImgSelected = "/Images/Gesture/down_yellow.png";
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets all three image paths directly from the arguments, for buttons that have no
        /// built-in cursor images.
        /// </summary>
        public void SetGestureImage(string imgNormal, string imgHover, string imgSelected)
        {
            ImgNormal = imgNormal;
            ImgHover = imgHover;
            ImgSelected = imgSelected;
        }
    }
}
