// Stand-in for the host (ZwCAD's managed API, ZwSoft.ZwCAD.ApplicationServices.Utilities): host
// services that GarreBex calls, answering from the active document and from plain state kept here.
// Preview bitmaps are blank placeholders; redrawing is not rebuilt.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwColor = ZwSoft.ZwCAD.Colors.Color;

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public enum ReservedStringEnumType
    {
        ByLayer,
        ByBlock
    }

    public static class Utilities
    {
        static bool needUpdateAssocArrayCreationTab, needUpdateHatchCreationTab, needUpdateMtextCreationTab;
        static ZwColor compareRevCloudColor = ZwColor.FromColorIndex(Colors.ColorMethod.None, 1);
        static int pointCloudCropState = -1, pointCloudStylizationType;
        static bool pointCloudCropShow = true, pointCloudCroppingInvert;
        static string pointCloudColorScheme = OriginalColorSchemeGuid;

        const string OriginalColorSchemeGuid = "00000000-0000-0000-0000-000000000000";

        // The host's part: the array being created, the point cloud's crop states and colour schemes (guid, name).
        public static ObjectId AssocArrayCreatingObjectId { get; set; }
        public static readonly List<string> PointCloudCropStates = new List<string>();
        public static readonly List<KeyValuePair<string, string>> PointCloudColorSchemes = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>(OriginalColorSchemeGuid, "Original")
        };

        static Document Active { get { return Application.DocumentManager.MdiActiveDocument; } }

        public static bool GetNeedUpdateAssocArrayCreationTab() { return needUpdateAssocArrayCreationTab; }
        public static void SetNeedUpdateAssocArrayCreationTab(bool value) { needUpdateAssocArrayCreationTab = value; }
        public static bool GetNeedUpdateHatchCreationTab() { return needUpdateHatchCreationTab; }
        public static void SetNeedUpdateHatchCreationTab(bool value) { needUpdateHatchCreationTab = value; }
        public static bool GetNeedUpdateMtextCreationTab() { return needUpdateMtextCreationTab; }
        public static void SetNeedUpdateMtextCreationTab(bool value) { needUpdateMtextCreationTab = value; }

        public static uint getCurDocObjsChangeControlFlag() { return Active == null ? 0 : Active.ObjectsChangeControlFlag; }

        public static void setCurDocObjsChangeControlFlag(uint flag)
        {
            if (Active != null)
            {
                Active.ObjectsChangeControlFlag = flag;
            }
        }

        // True while a command runs in the active document.
        public static bool GetCommandStatus() { return Active != null && Active.ActiveCommand != null; }

        // This host runs the ribbon interface.
        public static bool IsRibbonApp() { return true; }

        public static bool IsUndoAvailable() { return Active != null && Active.UndoHistory.Count > 0; }
        public static bool IsMultiRedoAvailable() { return Active != null && Active.RedoHistory.Count > 0; }
        public static List<MgdUndoCommandInfo> GetUndoCommandNames(int maxItems) { return History(Active == null ? null : Active.UndoHistory, maxItems); }
        public static List<MgdUndoCommandInfo> GetRedoCommandNames(int maxItems) { return History(Active == null ? null : Active.RedoHistory, maxItems); }

        // The latest first.
        static List<MgdUndoCommandInfo> History(List<string> names, int maxItems)
        {
            return (names ?? new List<string>()).AsEnumerable().Reverse().Take(maxItems).Select(n => new MgdUndoCommandInfo { CommandName = n }).ToList();
        }

        // No layer filter is applied in this stand-in: every layer.
        public static ObjectIdCollection GetCurrentFilteredLayerList(Database db)
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (ObjectId id in (SymbolTable)db.LayerTableId.Open(OpenMode.ForRead))
            {
                ids.Add(id);
            }
            return ids;
        }

        // Regenerates the layers' entities on screen; nothing is drawn here.
        public static void RegenLayers(ObjectId[] layerIds, int flags) { }

        // Updates the dimension's graphics; nothing is drawn here.
        public static void UpdateDimension(ObjectId dimensionId) { }

        public static IntPtr DrawLTypeBitmap(ObjectId linetypeId) { return BlankBitmap(100, 16); }
        public static IntPtr DrawLWeightBitmap(LineWeight lineWeight) { return BlankBitmap(100, 16); }
        public static IntPtr DrawTextStyleBitmap(string textStyleName, string sampleText) { return BlankBitmap(100, 24); }

        static IntPtr BlankBitmap(int width, int height)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(new Bitmap(width, height)));
        }

        public static void ReleaseBitmap(IntPtr bitmapHandle)
        {
            GCHandle handle = GCHandle.FromIntPtr(bitmapHandle);
            ((Bitmap)handle.Target).Dispose();
            handle.Free();
        }

        public static string GetReservedString(ReservedStringEnumType type, bool localized) { return type.ToString(); }

        public static int CircleSide() { return Convert.ToInt32(Application.GetSystemVariable("VIEWRES")); }

        public static int NumberofSavedUCS()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            return db == null ? 0 : ((SymbolTable)db.UcsTableId.Open(OpenMode.ForRead)).Count();
        }

        // "BYLAYER", "BYBLOCK", "." (none), an index "1".."255" or "RGB:r,g,b".
        public static string ZcCmColorToString(ZwColor color)
        {
            if (color == null)
            {
                return null;
            }
            switch (color.ColorMethod)
            {
                case Colors.ColorMethod.ByLayer: return "BYLAYER";
                case Colors.ColorMethod.ByBlock: return "BYBLOCK";
                case Colors.ColorMethod.ByAci: return color.ColorIndex.ToString();
                case Colors.ColorMethod.ByColor: return "RGB:" + color.Red + "," + color.Green + "," + color.Blue;
                default: return ".";
            }
        }

        public static ZwColor StringToZcCmColorEx(string text)
        {
            string value = (text ?? "").Trim().ToUpperInvariant();
            short index;
            if (value == "BYLAYER" || value == "BYBLOCK" || value == ".")
            {
                return ZwColor.FromColorIndex(Colors.ColorMethod.None, (short)(value == "BYLAYER" ? 256 : value == "BYBLOCK" ? 0 : 257));
            }
            if (short.TryParse(value, out index) && index > 0 && index < 256)
            {
                return ZwColor.FromColorIndex(Colors.ColorMethod.None, index);
            }
            string[] rgb = value.StartsWith("RGB:") ? value.Substring(4).Split(',') : new string[0];
            byte r, g, b;
            if (rgb.Length == 3 && byte.TryParse(rgb[0], out r) && byte.TryParse(rgb[1], out g) && byte.TryParse(rgb[2], out b))
            {
                return ZwColor.FromRgb(r, g, b);
            }
            return null;
        }

        public static ZwColor GetCompareRevCloudColor() { return compareRevCloudColor; }
        public static void SetCompareRevCloudColor(ZwColor color) { compareRevCloudColor = color; }

        public static string getRegistryRootKey() { return "Software\\ZWSOFT\\ZWCAD\\2025\\en-US"; }

        public static ObjectId GetAssocArrayCreatingObjectId() { return AssocArrayCreatingObjectId; }

        public static void SetSysvarHATCHTYPE(int value) { Application.SetSystemVariable("HATCHTYPE", value); }
        public static void SetSysvarHPRELATIVEPS(int value) { Application.SetSystemVariable("HPRELATIVEPS", value); }

        public static int GetPointCloudCroppingCount() { return PointCloudCropStates.Count; }
        public static List<string> GetPointCloudCropStateNameList() { return new List<string>(PointCloudCropStates); }
        public static int GetPointCloudCurrentCropStateName() { return pointCloudCropState; }
        public static void SetPointCloudCurrentCropStateName(string name) { pointCloudCropState = PointCloudCropStates.IndexOf(name); }
        public static bool GetPointCloudCropShow() { return pointCloudCropShow; }
        public static void SetPointCloudCropShow(bool value) { pointCloudCropShow = value; }
        public static bool GetPointCloudCroppingInvert() { return pointCloudCroppingInvert; }
        public static void SetPointCloudCroppingInvert(bool value) { pointCloudCroppingInvert = value; }
        public static int GetPointCloudStylizationType() { return pointCloudStylizationType; }
        public static void SetPointCloudStylizationType(int type) { pointCloudStylizationType = type; }

        // How many stylization types the picked point clouds offer: the colour schemes besides the original.
        public static int GetPointCloudCanStylizationType() { return PointCloudColorSchemes.Count - 1; }

        public static bool GetColorSchemeComboCurrentState(out string schemeName, out string guid, out bool isOriginalColor)
        {
            KeyValuePair<string, string> scheme = PointCloudColorSchemes.Find(s => s.Key == pointCloudColorScheme);
            schemeName = scheme.Value;
            guid = scheme.Key;
            isOriginalColor = guid == OriginalColorSchemeGuid;
            return guid != null;
        }

        public static bool GetColorSchemeShowInCombo(ref string[] schemeNames, ref string[] guids)
        {
            schemeNames = PointCloudColorSchemes.Select(s => s.Value).ToArray();
            guids = PointCloudColorSchemes.Select(s => s.Key).ToArray();
            return schemeNames.Length > 0;
        }

        public static void SetPointCloudColorScheme(string guid) { pointCloudColorScheme = guid; }
    }
}
