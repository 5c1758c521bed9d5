/*
 * Builds the viewport-layout list: ten entries, each with a resource-table name, a 16x16 icon and
 * a command macro that the caller runs when the entry is picked. EnableofVpBox allows the list
 * only when a drawing is open and TileMode is true.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using ZwRibbonBase;

using ZwSoft.ZwCAD.ApplicationServices;

namespace GarreBex
{
    public class ZwViewportNet
    {     
        //初始化
        public ZwViewportNet()
        {

        }

        //VPORTS按钮下列表
        public List<ViewportListInfo> GetAllVpInfo()
        {
            // Every macro except the first one begins by resetting to a single viewport with
            // -VPORTS _SI before splitting. Each layout therefore starts from one viewport, not
            // from the viewport that is active.
            return new List<ViewportListInfo>() 
	        {
		        LoadViewport("ID_RB2120", "^C^C_-VPORTS _SI", "ZWRC_VPONE"),
                LoadViewport("ID_RB2121", "^C^C_-VPORTS _SI ^C^C_-VPORTS _2 _V", "ZWRC_VPDOUBLEV"),
                LoadViewport("ID_RB2122", "^C^C_-VPORTS _SI ^C^C_-VPORTS _2 _H", "ZWRC_VPDOUBLEH"),
                LoadViewport("ID_RB2123", "^C^C_-VPORTS _SI ^C^C_-VPORTS _3 _R", "ZWRC_VPTHREER"),
                LoadViewport("ID_RB2124", "^C^C_-VPORTS _SI ^C^C_-VPORTS _3 _L", "ZWRC_VPTHREEL"),
                LoadViewport("ID_RB2125", "^C^C_-VPORTS _SI ^C^C_-VPORTS _3 _A", "ZWRC_VPTHREET"),
                LoadViewport("ID_RB2126", "^C^C_-VPORTS _SI ^C^C_-VPORTS _3 _B", "ZWRC_VPTHREEB"),
                LoadViewport("ID_RB2127", "^C^C_-VPORTS _SI ^C^C_-VPORTS _3 _V", "ZWRC_VPTHREEV"),
                LoadViewport("ID_RB2128", "^C^C_-VPORTS _SI ^C^C_-VPORTS _3 _H", "ZWRC_VPTHREEH"),
                LoadViewport("ID_RB2129", "^C^C_-VPORTS _SI ^C^C_-VPORTS _4 _E", "ZWRC_VPFOUREQ"),
            };
        }

        //从资源表内加载视口
        private ViewportListInfo LoadViewport(string sName, string sCmd, string sImage)
        {
            // The command string is stored unchanged. iImage is null when the icon object is not
            // an ImageSource, because of the "as" cast.
            return new ViewportListInfo()
            {
                sName = SupportResourceUtil.GetString(sName),
                sCmd = sCmd,
                iImage = SupportResourceUtil.GetIcon(sImage, new System.Drawing.Size(16, 16)) as System.Windows.Media.ImageSource
            };
        }

        //检查下拉列表是否可用
        public bool EnableofVpBox()
        {
            if (ZwDocNet.CurDwg() == null)
            {
                return false;
            }

            // TileMode is true in the model tab and false on a layout, so the list is disabled on
            // layouts.
            bool bEnableVp = Application.DocumentManager.MdiActiveDocument.Database.TileMode;
            return bEnableVp;
        }    
    }
}
