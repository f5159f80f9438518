/*
 * Serializable record of where one button label and its parts are placed, which
 * ButtonLabelParam.SetButtonlParam reads field by field. The constructor fills in the identity,
 * alignment, maximum text width and default ellipse sizes. The caller sets the rectangle, text
 * point, ellipse points and line points afterwards.
 */
using System.Windows;

namespace BelteTor
{
    /// <summary>
    /// 按键标签实体参数
    /// </summary>
    [System.Serializable]
    public class ButtonLablePosition
    {
        /// <summary>
        /// These are public fields rather than properties, so the constructor can set Width and
        /// Height on the stored struct in place. Modifying a member of a struct returned by a
        /// property getter is a compile error.
        /// </summary>
        public Size BigPointSize, SmallPointSize;

        /// <summary>
        /// The big ellipse defaults to 10 by 10 and the small one to 6 by 6. LabelRect, the points
        /// and LinePoints keep their default values, and a null LinePoints makes SetButtonlParam
        /// leave the line unchanged.
        /// </summary>
        public ButtonLablePosition(int id, int buttonId, int maxLableWidth = 100, HorizontalAlignment textAlign = (HorizontalAlignment.Left))
        {
            this.ID = id;
            this.ButtonId = buttonId;
            this.TextAlign = textAlign;
            this.MaxLableWidth = maxLableWidth;
            this.BigPointSize.Width = 10d;
            this.BigPointSize.Height = 10d;
            this.SmallPointSize.Width = 6d;
            this.SmallPointSize.Height = 6d;
        }

        private int _id;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _buttonId;
        public int ButtonId
        {
            get { return _buttonId; }
            set { _buttonId = value; }
        }

        private HorizontalAlignment _textAlign;
        public HorizontalAlignment TextAlign
        {
            get { return _textAlign; }
            set { _textAlign = value; }
        }

        private Rect _labelRect;
        public Rect LabelRect
        {
            get { return _labelRect; }
            set { _labelRect = value; }
        }

        private Point _textPoint;
        public Point TextPoint
        {
            get
            {
                return _textPoint;
            }
            set { _textPoint = value; }
        }

        private Point _bigPoint;
        public Point BigPoint
        {
            get
            {
                return _bigPoint;
            }
            set { _bigPoint = value; }
        }

        private Point _smallPoint;
        public Point SmallPoint
        {
            get
            {
                return _smallPoint;
            }
            set { _smallPoint = value; }
        }
        /// <summary>
        /// SetButtonlParam uses only lengths 2 and 3.
        /// </summary>
        private Point[] _linePoints;
        public Point[] LinePoints
        {
            get { return _linePoints; }
            set
            {
                _linePoints = value;
            }
        }

        private int _maxLableWidth;
        public int MaxLableWidth
        {
            get => _maxLableWidth;
            set => _maxLableWidth = value;
        }
    }
}
