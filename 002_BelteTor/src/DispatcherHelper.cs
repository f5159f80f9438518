/*
 * Runs every Windows message already queued on the calling thread, then returns.
 */
using System.Windows;

namespace BelteTor
{
  public static class DispatcherHelper
  {

    public static void DoEvents()
    {
        System.Windows.Forms.Application.DoEvents();
    }
  }
}
