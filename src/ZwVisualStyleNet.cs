/*
 * Supplies the shade-mode entries for a visual style list and reports which entry matches the
 * active viewport. LoadVs fills the static VisualStyleList only while it is empty, with seven
 * entries keyed 0 to 6. Each entry holds a localized name, a 32-pixel icon and a SHADEMODE command
 * string. GetAllVisualStyle copies these entries into ZwShadeModeComboInfo objects, and
 * GetDisplayShModeInfo maps the current view's RenderMode to a key in that same list.
 */
using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.GraphicsSystem;
using System.Collections.Generic;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;
using System.Windows.Media.Imaging;

namespace GarreBex
{
    //设置视觉样式使用
    public class ZwVisualStyleNet
    {
        //视觉样式列表，只加载一次
        public static Dictionary<int, ShadeModelInfo> VisualStyleList = new Dictionary<int, ShadeModelInfo>();
        enum Flags
        {
            None = 0,
            Update =1
        }
        private Flags flag;
        //是否需要设置当前视觉样式
        public bool NeedSetCurVs = true;

        //构造函数
        public ZwVisualStyleNet()
        {
        }
        /// <summary>
        /// 获取视觉样式
        /// </summary>
        /// <returns></returns>
        public List<ZwShadeModeComboInfo> GetAllVisualStyle()
        {
            // LoadVs runs first so the shared list is filled on first use; output order follows
            // the enumeration of VisualStyleList.
            List<ZwShadeModeComboInfo> shadeModeComboInfoList = new List<ZwShadeModeComboInfo>();
            LoadVs();
            foreach (var item in VisualStyleList)
            {
                ZwShadeModeComboInfo zwShadeModeComboInfo = new ZwShadeModeComboInfo();
                zwShadeModeComboInfo.Index = item.Value.iType;
                zwShadeModeComboInfo.ShadeModeCommand = item.Value.sCmd;
                zwShadeModeComboInfo.ShadeModeName = item.Value.sName;
                shadeModeComboInfoList.Add(zwShadeModeComboInfo);
            }
            return shadeModeComboInfoList;
        }
        //获取当前视图的状态
        public int GetDisplayShModeInfo()
        {
            // Stays 0 when no drawing or document is open or no view is found.
            int nResult = 0;
            if (null == ZwDocNet.CurDwg())
            {
                return nResult;
            }
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
            {
                return nResult;
            }
            //获取当前视口状态
            int index = Convert.ToInt32(ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("CVPORT")); 
            //读取视图
            ZwSoft.ZwCAD.GraphicsSystem.View zcGsView = doc.GraphicsManager.GetCurrentZcGsView(index);
            // CVPORT identifies the active viewport, whose GS view is read above; a null view
            // leaves the result at 0.
            if (null != zcGsView)
            {
                //获取当前渲染模式
                RenderMode iRenderMode = zcGsView.Mode;
                //根据渲染模式换算列表索引
                if ((int)iRenderMode > 1 && (int)iRenderMode < 8)
                {
                    // RenderMode values 2 through 7 shift down by one and others pass through: 0
                    // gives 0, 1 gives 1, 2 also gives 1, and 7 gives 6, the last list key.
                    nResult = (int)iRenderMode - 1;
                }
                else
                {
                    nResult = (int)iRenderMode;
                }
            }
            return nResult;
        }
        //读取视觉模式信息
        private ShadeModelInfo GetShadeModelInfo(string sName, string sImage, string sCmd, int eFlag)
        {
            // Builds one entry: iType copies eFlag, sName is the localized string for the resource
            // key, and sCmd is kept verbatim.
            ShadeModelInfo tmpInfo = new ShadeModelInfo();
            tmpInfo.iType = eFlag;//视觉模式
            tmpInfo.sName =  SupportResourceUtil.GetString(sName);
            tmpInfo.sCmd = sCmd; 
            //转成BitmapImage格式 存图标等
            System.Drawing.Bitmap bitmap = SupportResourceUtil.GetBitmap(sImage, new System.Drawing.Size(32, 32)) as System.Drawing.Bitmap;
            if (null == bitmap)
            {
                // Without a bitmap the entry is still returned, only without an iImage.
                return tmpInfo;
            }
            System.IO.Stream ms = new System.IO.MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // Rewound after saving so BitmapImage reads the PNG from its first byte instead of
            // from the end of the stream.
            ms.Position = 0;
            tmpInfo.iImage = new BitmapImage();
            tmpInfo.iImage.BeginInit();
            tmpInfo.iImage.StreamSource = ms;
            tmpInfo.iImage.EndInit();
            return tmpInfo;
        }
        /// <summary>
        /// 加载视觉样式信息
        /// </summary>
        private void LoadVs()
        {
            //如果列表为null 或者 个数大于0 就不用再读一遍了
            if (null == VisualStyleList || VisualStyleList.Count > 0)
            {
                return;
            }
            // Keys equal iType, so an index from GetDisplayShModeInfo can be looked up directly.
            // Each command starts with ^C^C, the menu-macro prefix that cancels a running command
            // before SHADEMODE.
            VisualStyleList.Add(0, GetShadeModelInfo("ID_RB1083", "_2d_LineFrame", "^C^C_SHADEMODE _2D", 0));
            VisualStyleList.Add(1, GetShadeModelInfo("ID_RB1085", "_3d_LineFrame", "^C^C_SHADEMODE _3D", 1));
            VisualStyleList.Add(2, GetShadeModelInfo("ID_RB1084", "_3d_Hide", "^C^C_SHADEMODE _Hidden", 2));
            VisualStyleList.Add(3, GetShadeModelInfo("ID_RB2145", "Flat", "^C^C_SHADEMODE _Flat", 3));
            VisualStyleList.Add(4, GetShadeModelInfo("ID_RB3778", "Grouraud", "^C^C_SHADEMODE _Gouraud", 4));
            VisualStyleList.Add(5, GetShadeModelInfo("ID_RB3779", "Flat_Edges", "^C^C_SHADEMODE _Flat+edges", 5));
            VisualStyleList.Add(6, GetShadeModelInfo("ID_RB3780", "Gouraud_Edge", "^C^C_SHADEMODE _gOuraud+edges", 6));
        }
        
    }//结束
}
