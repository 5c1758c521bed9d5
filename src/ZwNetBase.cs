/*
 * Static helpers that connect ribbon UI code to the CAD host. ExecuteCommand maps a command macro
 * to a menu ID and sends both to the ribbon message center, first capturing the drawing name and
 * implied selection for xref-related commands. Other helpers show color dialogs, read and write
 * system variables as CAD colors, draw small color-swatch bitmaps for buttons, read the
 * file-compare drawing details, and get or set properties of an associative array. The array
 * helpers locate their target either in the pickfirst selection or in an array currently being
 * created, and they lock the active document while writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Windows;
using ZwSoft.ZwCAD.Runtime;

using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using ZwRibbonBase;

namespace GarreBex
{
    public class ZwNetBase
    {
        /// <summary>
        /// Caches the OS check so it runs only once; null means not yet computed.
        /// </summary>
        static bool? m_bIsWindows8;

        public static bool IsWindows8
        {
            get
            {
                if (!m_bIsWindows8.HasValue)
                {
                    var version = Environment.OSVersion;
                    // True for NT versions above 6.1: 6.1 gives false because the minor version is
                    // not above 1, 6.2 gives true, and 10.0 gives true through Major > 6.
                    m_bIsWindows8 = version.Platform == PlatformID.Win32NT
                                    && version.Version.Major >= 6
                                    && (version.Version.Major > 6 || version.Version.Minor > 1);
                }
                return m_bIsWindows8.Value;
            }
        }

        /// <summary>
        /// Written by ExecuteCommand just before an xref-type command is sent, so code handling
        /// that command can use the selection and drawing that were active when it was issued.
        /// </summary>
        public static SelectionSet m_XrefSel = null;
        public static string m_XrefFilename = null;

        public static void ExecuteCommand(string sCommand)
        {
            if (String.IsNullOrEmpty(sCommand))
            {
                return;
            }

            //获取命令 ID
            const int IDM_FILE_NEW = 0xE100;
            const int IDM_FILE_OPEN = 0xE101;
            const int IDM_FILE_EXIT = 0xE141;
            const int IDM_WINDOW_CASCADE = 0xE132;
            const int IDM_WINDOW_TILE_HORZ = 0xE133;
            const int IDM_WINDOW_TILE_VERT = 0xE134;
            const int IDM_FILE_RECOVER = -4;
            const int IDC_ZCadFCmp = -5;
            const int IDC_ZcadHATCHEDIT = 57656;

            // Stays -1 when no pattern matches; the command string is still sent with that ID.
            int iMenuId = -1;
            // Matching is case-insensitive and substring-based, and the first matching branch
            // wins, e.g. "^c^c_qnew" maps to IDM_FILE_NEW.
            if (sCommand.ToUpper().Contains("^C^C_NEW") || sCommand.ToUpper().Contains("^C^C_QNEW"))    
            {
                iMenuId = IDM_FILE_NEW;
            }
            else if (sCommand.ToUpper().Contains("^C^C_OPEN"))
            {
                iMenuId = IDM_FILE_OPEN;
            }
            else if (sCommand.ToUpper().Contains("^C^C_QUIT"))
            {
                iMenuId = IDM_FILE_EXIT;
            }
            else if (sCommand.ToUpper().Contains("^C^C_SYSWINDOWS _CASCADE"))
            {
                iMenuId = IDM_WINDOW_CASCADE;
            }
            else if (sCommand.ToUpper().Contains("^C^C_SYSWINDOWS _HOR"))
            {
                iMenuId = IDM_WINDOW_TILE_HORZ;
            }
            else if (sCommand.ToUpper().Contains("^C^C_SYSWINDOWS _VERT"))
            {
                iMenuId = IDM_WINDOW_TILE_VERT;
            }
            else if (sCommand.ToUpper().Contains("^C^C_RECOVER"))
            {
                iMenuId = IDM_FILE_RECOVER;
            }
            else if (sCommand.ToUpper().Contains("^C^C_XCLIP") || sCommand.ToUpper().Contains("^C^C_XREF") || sCommand.ToUpper().Contains("^C^C_XOPEN") || sCommand.ToUpper().Contains("^C^C_REFEDIT"))
            {
                //for some xref command we need to get the selection before
                var doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                m_XrefFilename = doc.Database.Filename;
                m_XrefSel = doc.Editor.SelectImplied().Value;
            }
            else if (sCommand.ToUpper().Contains("^C^C_FCMP"))
            {
                iMenuId = IDC_ZCadFCmp;
            }
            else if (sCommand.ToUpper().Contains("_HATCHEDIT") || sCommand.ToUpper().Contains("_-HATCHEDIT") )
            {
                iMenuId = IDC_ZcadHATCHEDIT;
            }

            ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.ERibbonMsgActive_Document_SendStringToExecute, sCommand, iMenuId);
        }

        public static bool ShowColorDlg(ref System.Drawing.Color cl)
        {
            var dialog = new ColorDialog();

            // The ref color is changed only when the user confirms with OK.
            if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
            {
                cl = dialog.Color.ColorValue;
                return true;
            }

            return false;
        }

        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow)
        {
            return Application.ShowModalDialog(formToShow);
        }

        public static string GetRoamableSupportFolder()
        {
            string sPath = string.Empty;

            return sPath;
        }

        public static ZwSoft.ZwCAD.Colors.Color GetColorFromColorDialog(ZwSoft.ZwCAD.Colors.Color defCol, bool bIncludeByBlockByLayer)
        {
            var dialog = new ColorDialog();
            dialog.Color = defCol;
            dialog.IncludeByBlockByLayer = bIncludeByBlockByLayer;

            // Returns null on cancel, so callers can tell a cancel apart from a chosen color.
            if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
            {
                return dialog.Color;
            }

            return null;
        }

        public static void InvokeHelp()
        {
            ZwSoft.ZwCAD.ApplicationServices.Application.InvokeHelp(null, null);
        }

        public static bool IsStartedByOLE()
        {
            try
            {
                // If the host call throws, the method falls through and reports true.
                return ZwSoft.ZwCAD.Internal.Utils.IsStartedByOLE();
            }
            catch
            { }

            return true;
        }

        public static void SetSysVarValue(string sName, object oVal)
        {
            ZwSoft.ZwCAD.ApplicationServices.Application.SetSystemVariable(sName, oVal);
        }

        public static ZwSoft.ZwCAD.Colors.Color getZcCmColorFromSysVar(string strSysVarName)
        {
            if (string.IsNullOrEmpty(strSysVarName))
            {
                return null;
            }

            var oVar = ZwDocNet.GetSysVar(strSysVarName);
            // Only string-valued variables are parsed; a missing or non-string value yields null.
            if (null != oVar && oVar is string)
            {
                var mColor = ZwSoft.ZwCAD.ApplicationServices.Utilities.StringToZcCmColorEx(oVar as string);

                return mColor;
            }

            return null;
        }

        public static bool setSysVarFromZcCmColor(string strSysVarName, ZwSoft.ZwCAD.Colors.Color color)
        {
            if (string.IsNullOrEmpty(strSysVarName) || null == color)
            {
                return false;
            }

            // The active document is locked for the write, and the lock is released when the using
            // block ends, including on the early false return.
            using (var docLock = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                string sSysVarValue = ZwSoft.ZwCAD.ApplicationServices.Utilities.ZcCmColorToString(color);
                if (string.IsNullOrEmpty(sSysVarValue))
                {
                    return false;
                }

                SetSysVarValue(strSysVarName, sSysVarValue);
                return true;
            }
        }

        public static ZwSoft.ZwCAD.Colors.Color getCompareRevCloudZcCmColor()
        {
            // An FCMPMODE of 0 means no cloud color is returned.
            short nFCMPMODE = Convert.ToInt16(ZwDocNet.GetSysVar("FCMPMODE"));
            if (nFCMPMODE == 0)
            {
                return null;
            }

            return ZwSoft.ZwCAD.ApplicationServices.Utilities.GetCompareRevCloudColor();
        }

        public static void setCompareRevCloudZcCmColor(ZwSoft.ZwCAD.Colors.Color color)
        {
            if (null == color)
            {
                return;
            }

            using (var docLock = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                ZwSoft.ZwCAD.ApplicationServices.Utilities.SetCompareRevCloudColor(color);
            }
        }

        public static BitmapImage getBitmapImage(ZwSoft.ZwCAD.Colors.Color inputColor)
        {
            if (null == inputColor)
            {
                return null;
            }

            int width = 16;
            int height = 16;
            // Only RGB is used, so the swatch is always opaque.
            SolidBrush drawBrush = new SolidBrush(System.Drawing.Color.FromArgb(inputColor.Red, inputColor.Green, inputColor.Blue));
            Bitmap image = new Bitmap(width, height);

            Graphics gp = Graphics.FromImage(image);
            gp.FillRectangle(drawBrush, 0, 0, width, height);
            gp.Dispose();
            drawBrush.Dispose();
            // The BMP bytes are copied into a second stream that the BitmapImage keeps as its
            // source, which allows the first stream to be disposed right away.
            MemoryStream ms = new MemoryStream();
            image.Save(ms, ImageFormat.Bmp);
            image.Dispose();

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = new MemoryStream(ms.ToArray());
            ms.Dispose();
            bmp.EndInit();

            return bmp;
        }

        public static BitmapImage getBitmapLargeImage(ZwSoft.ZwCAD.Colors.Color inputColor, bool bMouseOver, bool bIsPressed)
        {
            if (null == inputColor)
            {
                return null;
            }

            int width = 32;
            int height = 32;

            SolidBrush drawBrush = new SolidBrush(System.Drawing.Color.FromArgb(inputColor.Red, inputColor.Green, inputColor.Blue));
            System.Drawing.Color clBkg = System.Drawing.Color.FromArgb(ZwWpfHelp.mRibbonTabPaneBkgColor.R, ZwWpfHelp.mRibbonTabPaneBkgColor.G, ZwWpfHelp.mRibbonTabPaneBkgColor.B);
            // The pressed state takes precedence over hover when both flags are set.
            if (bIsPressed)
            {
                clBkg = System.Drawing.Color.FromArgb(ZwWpfHelp.mRibbonPaneIconBtnBkgSelectColor.R, ZwWpfHelp.mRibbonPaneIconBtnBkgSelectColor.G, ZwWpfHelp.mRibbonPaneIconBtnBkgSelectColor.B);
            }
            else if (bMouseOver)
            {
                clBkg = System.Drawing.Color.FromArgb(ZwWpfHelp.mRibbonPaneIconBtnBkgHoverColor.R, ZwWpfHelp.mRibbonPaneIconBtnBkgHoverColor.G, ZwWpfHelp.mRibbonPaneIconBtnBkgHoverColor.B);
            }

            SolidBrush bkgBrush = new SolidBrush(clBkg);

            Bitmap image = new Bitmap(width, height);

            Graphics gp = Graphics.FromImage(image);
            gp.FillRectangle(bkgBrush, 0, 0, width, height);
            // The 24x24 swatch starts at offset 4, leaving a 4-pixel background border on each
            // side of the 32x32 image.
            gp.FillRectangle(drawBrush, 4, 4, 24, 24);
            gp.Dispose();
            bkgBrush.Dispose();
            drawBrush.Dispose();

            MemoryStream ms = new MemoryStream();
            image.Save(ms, ImageFormat.Bmp);
            image.Dispose();

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = new MemoryStream(ms.ToArray());
            ms.Dispose();
            bmp.EndInit();

            return bmp;
        }

        public static BitmapImage getBitmapImageForDrawOrder(bool bMouseOver)
        {
            var mColor = getZcCmColorFromSysVar("FCMPCOLOR1");
            var mColor2 = getZcCmColorFromSysVar("FCMPCOLOR2");
            if (null == mColor || null == mColor2)
            {
                return null;
            }

            // Defaults to 1 when the variable cannot be read.
            short nFCMPFRONT = 1;
            var value = ZwDocNet.GetSysVar("FCMPFRONT");
            if (null != value)
            {
                nFCMPFRONT = (short)value;
            }

            int width = 32;
            int height = 32;

            System.Drawing.Color color1 = System.Drawing.Color.FromArgb(mColor.Red, mColor.Green, mColor.Blue);
            System.Drawing.Color color2 = System.Drawing.Color.FromArgb(mColor2.Red, mColor2.Green, mColor2.Blue);
            System.Drawing.Color clBkg = System.Drawing.Color.FromArgb(ZwWpfHelp.mRibbonTabPaneBkgColor.R, ZwWpfHelp.mRibbonTabPaneBkgColor.G, ZwWpfHelp.mRibbonTabPaneBkgColor.B);

            if (bMouseOver)
            {
                clBkg = System.Drawing.Color.FromArgb(ZwWpfHelp.mRibbonPaneIconBtnBkgHoverColor.R, ZwWpfHelp.mRibbonPaneIconBtnBkgHoverColor.G, ZwWpfHelp.mRibbonPaneIconBtnBkgHoverColor.B);
            }

            SolidBrush drawBrush1 = new SolidBrush(color1);
            SolidBrush drawBrush2 = new SolidBrush(color2);
            SolidBrush bkgBrush = new SolidBrush(clBkg);

            Bitmap image = new Bitmap(width, height);

            Graphics gp = Graphics.FromImage(image);
            gp.FillRectangle(bkgBrush, 0, 0, width, height);

            // The two 20x20 squares at (4,4) and (8,8) overlap in a 16x16 region, and the one
            // painted second appears in front: with FCMPFRONT 1, color1 is drawn last and covers
            // color2.
            if (1 == nFCMPFRONT)
            {
                gp.FillRectangle(drawBrush2, 8, 8, 20, 20);
                gp.FillRectangle(drawBrush1, 4, 4, 20, 20);
            }
            else
            {
                gp.FillRectangle(drawBrush1, 4, 4, 20, 20);
                gp.FillRectangle(drawBrush2, 8, 8, 20, 20);
            }
            gp.Dispose();
            bkgBrush.Dispose();
            drawBrush1.Dispose();
            drawBrush2.Dispose();

            MemoryStream ms = new MemoryStream();
            image.Save(ms, ImageFormat.Bmp);
            image.Dispose();

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = new MemoryStream(ms.ToArray());
            ms.Dispose();
            bmp.EndInit();

            return bmp;
        }

        public static List<string> getFCmpDrawingInfo(bool bFCmpFirstDrawingInfo)
        {
            List<string> DrawingInfo = new List<string>();

            string sFCmpFileName = string.Empty;
            string sSaveTime = string.Empty;
            string sEditBy = string.Empty;

            // Chooses between the first and second compared drawing's system variables.
            if (bFCmpFirstDrawingInfo)
            {
                sFCmpFileName = "FCMPFIRSTPATH";
                sSaveTime = "FCMPFIRSTSAVETIME";
                sEditBy = "FCMPFIRSTEDITBY";
            }
            else
            {
                sFCmpFileName = "FCMPSECONDPATH";
                sSaveTime = "FCMPSECONDSAVETIME";
                sEditBy = "FCMPSECONDEDITBY";
            }

            string sFileFullPath = string.Empty;
            string sFilePath = string.Empty;
            string sFileName = string.Empty;
            string sTimeValue = string.Empty;
            string sEditByValue = string.Empty;

            var oFileName = ZwDocNet.GetSysVar(sFCmpFileName);
            if (null != oFileName)
            {
                sFileFullPath = oFileName.ToString();
            }

            var oTimeValue = ZwDocNet.GetSysVar(sSaveTime);
            if (null != oTimeValue)
            {
                sTimeValue = oTimeValue.ToString();
            }

            var oEditByValue = ZwDocNet.GetSysVar(sEditBy);
            if (null != oEditByValue)
            {
                sEditByValue = oEditByValue.ToString();
            }

            // Splits the stored path, e.g. "C:\a\b.dwg" becomes file "b.dwg" and folder "C:\a"; an
            // empty path leaves both empty.
            if (!string.IsNullOrEmpty(sFileFullPath))
            {
                sFilePath = Path.GetDirectoryName(sFileFullPath);
                sFileName = Path.GetFileName(sFileFullPath);
            }

            // Always four entries in fixed order: file name, folder, save time, edited by; unset
            // variables give empty strings.
            DrawingInfo.Add(sFileName);
            DrawingInfo.Add(sFilePath);
            DrawingInfo.Add(sTimeValue);
            DrawingInfo.Add(sEditByValue);

            return DrawingInfo;
        }

        public static bool SetAssocArrayPropertity(int nObjectPropertity, object objectPropertityValue)
        {
            ObjectId mAssocArrayObjectId = ObjectId.Null;

            // If the pickfirst set is non-empty, it must hold exactly one object, otherwise the ID
            // stays Null and the method returns false; the array being created is used only when
            // nothing is preselected.
            if (ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst())
            {
                List<ObjectId> mObjectIdList = ZwSoft.ZwCAD.Internal.Utils.GetObjectsInPickFirst();
                if (mObjectIdList.Count == 1)
                {
                    mAssocArrayObjectId = mObjectIdList.ElementAt(0);
                }
            }
            else
            {
                mAssocArrayObjectId = ZwSoft.ZwCAD.ApplicationServices.Utilities.GetAssocArrayCreatingObjectId();
            }

            if(!mAssocArrayObjectId.IsValid)
            {
                return false;
            }

            bool isSeted = false;
            // The document is locked for the write, and the host's result is passed back as the
            // return value.
            using (var docLock = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                isSeted = ZwSoft.ZwCAD.Internal.Utils.SetAssocArrayPropertity(mAssocArrayObjectId, nObjectPropertity, objectPropertityValue);
            }

            return isSeted;
        }

        public static object GetAssocArrayPropertity(int nObjectPropertity)
        {
            ObjectId mAssocArrayObjectId = ObjectId.Null;

            // Uses the same target lookup as SetAssocArrayPropertity, returning null when there is
            // no single valid target.
            if (ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst())
            {
                List<ObjectId> mObjectIdList = ZwSoft.ZwCAD.Internal.Utils.GetObjectsInPickFirst();
                if (mObjectIdList.Count == 1)
                {
                    mAssocArrayObjectId = mObjectIdList.ElementAt(0);
                }
            }
            else
            {
                mAssocArrayObjectId = ZwSoft.ZwCAD.ApplicationServices.Utilities.GetAssocArrayCreatingObjectId();
            }
            if (!mAssocArrayObjectId.IsValid)
            {
                return null;
            }
            return ZwSoft.ZwCAD.Internal.Utils.GetAssocArrayPropertity(mAssocArrayObjectId, nObjectPropertity);
        }

        public static bool IsInAssocArrayCreating()
        {
            return ZwSoft.ZwCAD.ApplicationServices.Utilities.GetAssocArrayCreatingObjectId().IsValid;
        }
    }

}
