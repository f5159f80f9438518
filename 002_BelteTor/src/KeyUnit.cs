/*
 * Describes keys for drawing on screen: KeyIdString pairs a numeric key value with its label, and
 * KeyUnit adds an id plus WPF path markup, polyline points, or both, for the key's outline.
 */
using System.Windows;
using System.Windows.Media;

namespace BelteTor
{
    public struct KeyIdString
    {
        public string KeyString;
        public int Value;

        public KeyIdString(int value, string keyString)
        {
            this.Value = value;
            this.KeyString = keyString;
        }
    }
    public struct KeyUnit
    {
        public byte Id;
        public byte Value;
        public string KeyString;
        public string PathData;  // Path.Data   StringCollection
        public PointCollection PositionPoints;   //Polyline's Points

        /// <summary>
        /// With no points passed the collection is created empty, not null, and PathData is set to
        /// an empty string.
        /// </summary>
        public KeyUnit(byte id, byte value, string keyString, params Point[] points)
        {
            Id = id;
            Value = value;
            KeyString = keyString;
            PathData = "";
            PositionPoints = new PointCollection();
            foreach (Point point in points)
            {
                PositionPoints.Add(point);
            }
        }
        public KeyUnit(byte id, byte value, string keyString, string pathData, params Point[] points)
        {
            Id = id;
            Value = value;
            KeyString = keyString;
            PathData = pathData;
            PositionPoints = new PointCollection();
            foreach (Point point in points)
            {
                PositionPoints.Add(point);
            }
        }

        /// <summary>
        /// Unlike the other two constructors, this one leaves PositionPoints null, so code that
        /// walks the points must check for null first.
        /// </summary>
        public KeyUnit( byte id,byte value, string keyString, string pathData)
        {
            Id = id;
            Value = value;
            KeyString = keyString;
            PathData = pathData;
            PositionPoints = null;
        }

    }
}
