/*
 * Declares an empty subclass of TravelLabelParam with only a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace BelteTor
{
    public class ButtonTravelLabelParam : TravelLabelParam
    {
        public ButtonTravelLabelParam() { }
    }
}
