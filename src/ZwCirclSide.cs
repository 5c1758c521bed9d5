/*
 * Wraps Utilities.CircleSide() in an instance method, so callers read the current value through
 * this class.
 */
using System.Windows;
using ZwRibbonBase;

using ZwSoft.ZwCAD.ApplicationServices;

namespace GarreBex
{
    public class ZwCirclSideNet
    {
        private bool bUpdate { get; set; }
        public bool bResetValue { get; set; }
        public ZwCirclSideNet()
        {

        }

        public int GetCurCircleSide()
        {
            return Utilities.CircleSide();
        }
    }
}
