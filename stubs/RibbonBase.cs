// Stand-in for the host (the ribbon framework, ZwRibbonBase): its message centre, which records
// every message it is sent, in order; its resource centre, which reads the shipped "ID=text" files
// and gives blank images; and the info classes that the ribbon's controls bind. Written from
// GarreBex's calls only. WPF values are stored as object, so that the classes load under Mono.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZwRibbonBase
{
    public enum MsgType
    {
        AccessBase_IsInBlockStatus,
        AssocArrayCreation_UpdateContent,
        AssocArrayEdit_UpdateContent,
        Attsync_Sel_Update,
        BACKGROUNDMASK_SERVICE,
        BackgroundMaskControl_IsAppBtnClick,
        BlockEditing_ContentUpdate,
        CMN_TOOGLEBTN_SET_ID_1int,
        CWpfWorkRegion_ResizeWindow,
        Camera_Update,
        CircSides,
        ColorControl_Update,
        ColorControl_UpdateAll,
        ConstructionLine_OnActive,
        CopyScale_MonitoringGrip,
        Copy_MonitoringGrip,
        CreateNewLayerTip_UpdateTips,
        DimStyleControl_Refresh,
        DropMenuText_Service,
        DropMenuText_SetLeaderItem,
        ERibbonMsgActive_Document_SendStringToExecute,
        FieldCompare_HideFileRow1,
        FieldCompare_HideFileRow2,
        FieldCompare_HideFileRow3,
        FieldCompare_SetDiffCountUpdate,
        FieldCompare_SetFirstEditByUpdate,
        FieldCompare_SetFirstPathUpdate,
        FieldCompare_SetFirstSaveTimeUpdate,
        FieldCompare_SetFrontFlag,
        FieldCompare_SetIndexUpdate,
        FieldCompare_SetRcItemShapeFlag,
        FieldCompare_SetRcMarginValue,
        FieldCompare_SetRowColor1Update,
        FieldCompare_SetRowColor2Update,
        FieldCompare_SetRowColorUpdate,
        FieldCompare_SetSecondEditByUpdate,
        FieldCompare_SetSecondFileSaveTimeUpdate,
        FieldCompare_SetSecondPathUpdate,
        FillGrip_Service,
        Fillet_And_Chamfer_Active,
        Fillet_And_Chamfer_Object_Service,
        GetDimBlankContent,
        GetViewportInformation,
        Get_UCS_Infomation,
        Get_UCS_Infomation_Grip,
        HATCHEDITOR_UpdateContent,
        HATCHEDIT_UpdateContent,
        InputTextSizeControl_DefaulText_Update,
        LAYERSTATES_CLEAN,
        LAYERSTATES_INITIALIZE,
        LayerCtrl_Select_ViewportVisual,
        LayersControl_Initialize_CurLayer,
        LayersControl_ObjectModified,
        LineTypeControl_Refresh,
        LineTypeControl_Update,
        LineWeightControl_Initialize,
        LineWeightControl_LWDisplayChanged,
        LineWeightControl_LWUnitsChanged,
        LineWeightControl_Update,
        LineWeightControl_UpdateDefaultText,
        MLeaderStyleControl_MLeaderStyle_Refresh,
        MLeaderStyleControl_MLeaderStyle_Update,
        MTEXTEDIT_Service,
        MTEXTEDIT_UpdateContent,
        MTEXTEDIT_UpdateTextStyle,
        MULTILINETEXTEDITOR_UpdateContent,
        Office2007_SetTooltipsProperty,
        OnActivatePropertyWin,
        RefEditLabel_OnActive,
        RibbonManager_ActiveCollapsedBtnEvent,
        RibbonManager_HideView,
        RibbonManager_UpdateAssocArrayCreation,
        Ribbon_Notify_QueryNewRedoState,
        Ribbon_Notify_QueryNewUndoState,
        TRANSPARENCYCONTROLMANAGER_UPDATE,
        TableEdit_Deal,
        TableStyleControl_TableStyle_Refresh,
        TableStyleControl_TableStyle_Update,
        TextStyleControl_Refresh,
        ViewControl_SetViewInfo,
        ViewControl_View_Refresh
    }

    public class CWpfMessage
    {
        public object Sender;
        public object Receiver;
        public MsgType Type;
        public object WParam;
        public object LParam;
    }

    public class CWpfMessageCenter
    {
        public readonly List<CWpfMessage> Sent = new List<CWpfMessage>();

        public void SendMessage(object sender, object receiver, MsgType type, object wParam = null, object lParam = null)
        {
            Sent.Add(new CWpfMessage { Sender = sender, Receiver = receiver, Type = type, WParam = wParam, LParam = lParam });
        }
    }

    public enum EnumResourceType
    {
        EREResourceIcon,
        EREResourceBitmap
    }

    public interface IResource
    {
        string getResourceString(string sID);
        object getResourceIcon(string sID, Size size);
        object getResourceBitmap(string sID, Size size);
    }

    // A resource library: the strings of the "ID=text" file named like the library, and blank art.
    public class CWpfResourceLibrary : IResource
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        internal CWpfResourceLibrary(string textFile)
        {
            foreach (string line in File.Exists(textFile) ? File.ReadAllLines(textFile) : new string[0])
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    strings[line.Substring(0, split).Trim()] = line.Substring(split + 1).Replace("\\n", "\n");
                }
            }
        }

        public string getResourceString(string sID)
        {
            string text;
            return strings.TryGetValue(sID, out text) ? text : "";
        }

        public object getResourceIcon(string sID, Size size)
        {
            return new Bitmap(size.Width, size.Height);
        }

        public object getResourceBitmap(string sID, Size size)
        {
            return new Bitmap(size.Width, size.Height);
        }
    }

    public class CWpfResourceCenter
    {
        string directory = "";

        public void SetResourceFilesDirectory(string path)
        {
            directory = path;
        }

        // Reads "<name>.txt" from the resource folder for the library "<name>.dll".
        public IResource CreateResourceLibrary(string libraryFile, bool hasStrings, string resourceName)
        {
            return new CWpfResourceLibrary(Path.Combine(directory, Path.ChangeExtension(libraryFile, ".txt")));
        }
    }

    public static class ZwWpfHelp
    {
        public static readonly CWpfMessageCenter m_MsgCenter = new CWpfMessageCenter();
        public static readonly CWpfResourceCenter m_ResCenter = new CWpfResourceCenter();

        // The hatch system variables whose change the hatch tab follows, and whether each changed.
        public static readonly Dictionary<string, bool> G_ZwHatchSysvarsMap = new[]
        {
            "HPNAME", "HPSCALE", "HPANG", "HPSPACE", "HPDOUBLE", "HPCOLOR", "HPBACKGROUNDCOLOR", "HPTRANSPARENCY", "HPLAYER",
            "HPASSOC", "HPANNOTATIVE", "HPSEPARATE", "HPDRAWORDER", "HPISLANDDETECTION", "HPISLANDDETECTIONMODE",
            "HATCHTYPE", "GFNAME", "GFANG", "GFSHIFT", "GFCLRSTATE", "GFCLRLUM", "GFCLR1", "GFCLR2"
        }.ToDictionary(name => name, name => false);

        public static readonly Color mRibbonTabPaneBkgColor = Color.FromArgb(245, 246, 247);
        public static readonly Color mRibbonPaneIconBtnBkgSelectColor = Color.FromArgb(197, 222, 245);
        public static readonly Color mRibbonPaneIconBtnBkgHoverColor = Color.FromArgb(222, 236, 249);
    }

    public class LayerInfo
    {
        public object LayerColor;
        public object ObjectId;
        public string LayerName;
        public bool IsSwitchOn;
        public bool IsFrozen;
        public bool IsLocked;
        public bool IsModified;
        public bool IsOverride;
        public bool IsLayFrozen;
        public int nIndex;
    }

    public class LayerMetaInfo
    {
        public object LayerColor;
        public string ColorName;
        public short ColorIndex;
        public object zcColor;
    }

    public class LineTypeInfo
    {
        public string LtypeName;
        public object ObjId;
        public IntPtr hBitmap;
    }

    public class LineWeightInfo
    {
        public string LWName;
        public int LWValue;
        public IntPtr hBitmap;
    }

    public class FontMetaInfo
    {
        public object ObjectId;
        public string sName;
        public IntPtr bmpHandle;
    }

    public class DimStyleInfo
    {
        public string sName;
        public object ObjectId;
    }

    public enum UCSFlags
    {
        UCS_FLAG_WORLD,
        UCS_FLAG_TOP,
        UCS_FLAG_BOTTOM,
        UCS_FLAG_FRONT,
        UCS_FLAG_BACK,
        UCS_FLAG_LEFT,
        UCS_FLAG_RIGHT,
        UCS_FLAG_NONAME,
        UCS_FLAG_NAME,
        UCS_FLAG_PRE
    }

    public class UCSInfo
    {
        public string szUcsName;
        public int ucsFlag;
    }

    public class ViewCoord
    {
        public int iType;
        public string sName;
        public object iImage;
    }

    public enum ViewIndex
    {
        ZW_ORTHO_NONE = -1,
        ZW_ORTHO_TOP,
        ZW_ORTHO_BOTTOM,
        ZW_ORTHO_LEFT,
        ZW_ORTHO_RIGHT,
        ZW_ORTHO_FRONT,
        ZW_ORTHO_BACK,
        ZW_ORTHO_SOUTHWEST,
        ZW_ORTHO_SOUTHEAST,
        ZW_ORTHO_NORTHEAST,
        ZW_ORTHO_NORTHWEST
    }

    public class ZwViewListInfo
    {
        public string ViewName;
        public int Flag;
    }

    public class ViewportListInfo
    {
        public string sName;
        public string sCmd;
        public object iImage;
    }

    // The gallery image is built in place, so it keeps its WPF type.
    public class ShadeModelInfo
    {
        public int iType;
        public string sName;
        public string sCmd;
        public System.Windows.Media.Imaging.BitmapImage iImage;
    }

    public class ZwShadeModeComboInfo
    {
        public int Index;
        public string ShadeModeCommand;
        public string ShadeModeName;
    }

    public class ZwTableCellStyleInfo
    {
        public string cellStyleName;
        public IntPtr cellStylePreviewImageHandle;
    }

    public class ZwPointCloudExCropInfo
    {
        public string CropName;
    }

    public class PointCloudColorSchemeInfo
    {
        public string SchemeName;
        public string Guid;
    }
}
