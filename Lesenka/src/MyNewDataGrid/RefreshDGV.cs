using System;
using System.Collections.Generic;

namespace MyNewDataGrid
{
    /// <summary>
    /// Broadcasts to every open grid (MyDataGrid2). RefreshAll: the grids whose query contains one
    /// of FindStr reload, with Key as settings key for those named in ControlSetKey.
    /// RefreshAllColor: all re-read the colour settings shared by the grids.
    /// </summary>
    public static class RefreshDGV
    {
        public class MyArgs : EventArgs
        {
            public MyArgs(IEnumerable<string> findStr, IEnumerable<string> controlSetKey, string key)
            {
                FindStr = findStr;
                ControlSetKey = controlSetKey;
                Key = key;
            }

            public IEnumerable<string> FindStr { get; }
            public IEnumerable<string> ControlSetKey { get; }
            public string Key { get; }
        }

        public static event EventHandler<MyArgs> RefreshAll;
        public static event EventHandler RefreshAllColor;

        public static void Refresh(IEnumerable<string> findStr, IEnumerable<string> controlSetKey = null, string key = "0")
        {
            RefreshAll?.Invoke(null, new MyArgs(findStr, controlSetKey, key));
        }

        public static void RefreshColor()
        {
            RefreshAllColor?.Invoke(null, EventArgs.Empty);
        }
    }
}
