// Stand-in for the host (its native error log, CppInteropWrapper): records the ribbon's errors.
using System.Collections.Generic;

namespace CppInteropWrapper
{
    public class CMCppWrapper
    {
        public static readonly List<string> RibbonExceptions = new List<string>();

        public void recordRibbonException(string message)
        {
            RibbonExceptions.Add(message);
        }
    }
}
