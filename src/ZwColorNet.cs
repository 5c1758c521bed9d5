/*
 * Builds the colour entries a ribbon colour control shows, reads the colour of the current
 * selection or the drawing's default colour (Cecolor), and writes a chosen colour back to the
 * selected entities or to Cecolor. Each entry keeps the original ZwCAD colour for applying and a
 * separate RGB swatch for display. ByLayer entries are shown in the colour of a layer, which is
 * tracked in m_byLayerColor. GetDisplayColorInfo and GetColorOfSelectedObjects refresh that field,
 * so one of them should run before GetByLayerColorInfo if its swatch is to match the current
 * layer. SetColorFromColorDialog chains these steps: initial colour, dialog, entry, then SetColor.
 */
using System;
using System.Collections.Generic;
using ZwRibbonBase;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Windows;


namespace GarreBex
{
    public class ZwColorNet
    {
        /// <summary>
        /// Colour of the layer that ByLayer resolves to. It stays null until a display or selection
        /// read sets it, and while it is null GetByLayerColorInfo returns the plain ByLayer entry.
        /// </summary>
        private ZwSoft.ZwCAD.Colors.Color m_byLayerColor;

        public bool NeedSetValue
        {
            get;
            set;
        }

        public ZwColorNet()
        {
            this.NeedSetValue = false;
        }

        /// <summary>
        /// 获取颜色列表
        /// </summary>
        /// <returns></returns>
        public List<LayerMetaInfo> GetInitColorInfoList()
        {
            // The list holds nine items: the ByLayer entry (index 256) first, then indexes 0
            // through 7. An item can be null when its colour cannot be resolved.
            List<LayerMetaInfo> infoList = new List<LayerMetaInfo>();

            infoList.Add(ZwColorNet.GetColorInfoFromIndex(256));
            for (short i = 0; i < 8; i++)
            {
                infoList.Add(ZwColorNet.GetColorInfoFromIndex(i));
            }

            return infoList;
        }

        /// <summary>
        /// 获取颜色信息
        /// </summary>
        /// <param name="colorIndex"></param>
        /// <returns></returns>
        static public LayerMetaInfo GetColorInfoFromIndex(short colorIndex)
        {
            // Builds a ZwCAD colour from the index and lets GetColorInfoFromZcadColor do the rest.
            return GetColorInfoFromZcadColor(ZwSoft.ZwCAD.Colors.Color.FromColorIndex(ColorMethod.None, colorIndex));
        }

        /// <summary>
        /// 获取颜色信息
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        static public LayerMetaInfo GetColorInfoFromZcadColor(ZwSoft.ZwCAD.Colors.Color color)
        {
            // A null colour gives null, but a missing drawing gives an empty LayerMetaInfo, so
            // callers must handle both results.
            if (null == color)
                return null;
            LayerMetaInfo info = new LayerMetaInfo();
            if (ZwDocNet.CurDwg() == null)
                return info;

            ZwSoft.ZwCAD.Colors.Color displayColor = null;
            bool isDifineLayer = false;

            // Indexes 1 to 7 are flagged so they never get the prefix added at the end; ByLayer
            // and ByBlock are flagged below for the same reason.
            if (1 <= color.ColorIndex && 7 >= color.ColorIndex)
            {
                isDifineLayer = true;
            }

            // A ByLayer entry shows the current layer's colour, or the ByLayer colour itself when
            // there is no current layer. If the layer colour cannot be read, displayColor stays
            // null and the method returns null.
            if (color.IsByLayer)
            {
                if (ZwDocNet.CurDwg().Clayer != ObjectId.Null)
                {
                    displayColor = GetColorOfLayer(Application.DocumentManager.MdiActiveDocument.Database.Clayer);
                }
                else
                {
                    displayColor = color;
                }

                isDifineLayer = true;
            }
            else if (color.IsByBlock)
            {
                // ByBlock is displayed with index 7.
                displayColor = ZwSoft.ZwCAD.Colors.Color.FromColorIndex(ColorMethod.None, 7);
                isDifineLayer = true;
            }
            else
            {
                displayColor = color;
            }

            if (displayColor == null)
                return null;

            // The swatch comes from displayColor, while the name, index and zcColor come from the
            // original colour. A ByLayer entry therefore still applies ByLayer even though it
            // shows the layer's colour.
            info.LayerColor = System.Windows.Media.Color.FromArgb(displayColor.ColorValue.A,
                                                     displayColor.ColorValue.R,
                                                     displayColor.ColorValue.G,
                                                     displayColor.ColorValue.B);
            info.ColorName = Utils.GetColorDisplayNameForRibbon(color);
            info.ColorIndex = color.ColorIndex;
            info.zcColor = color;

            // Only ACI colours that are neither 1 to 7 nor ByLayer or ByBlock get the resource
            // text plus a space in front of their name; RGB colours keep the plain name.
            if (displayColor.IsByAci && !isDifineLayer)
            {
                string strByLayerDisplayName = SupportResourceUtil.GetString("ID_RB2165");
                info.ColorName = strByLayerDisplayName + " " + info.ColorName;
            }

            return info;
        }


        /// <summary>
        /// 获取颜色名称
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetInitColorNameFromIndex(short index)
        {
            // Indexes 0 to 7 and 256 have names; any other index yields an empty string.
            string sName = "";
            switch (index)
            {
                case 0:
                    sName = ZwSoft.ZwCAD.ApplicationServices.Utilities.GetReservedString(ReservedStringEnumType.ByBlock, true); 
                    break;
                case 1:
                    sName = SupportResourceUtil.GetString("ID_RB3802");
                    break;
                case 2:
                    sName = SupportResourceUtil.GetString("ID_RB3803");
                    break;
                case 3:
                    sName = SupportResourceUtil.GetString("ID_RB3804");
                    break;
                case 4:
                    sName = SupportResourceUtil.GetString("ID_RB3805");
                    break;
                case 5:
                    sName = SupportResourceUtil.GetString("ID_RB3806");
                    break;
                case 6:
                    sName = SupportResourceUtil.GetString("ID_RB3807");
                    break;
                case 7:
                    sName = SupportResourceUtil.GetString("ID_RB3808");
                    break;
                case 256:
                    sName = ZwSoft.ZwCAD.ApplicationServices.Utilities.GetReservedString(ReservedStringEnumType.ByLayer, true);
                    break;
            }
            return sName;
        }

        /// <summary>
        /// 获取随图层
        /// </summary>
        /// <returns></returns>
        public LayerMetaInfo GetByLayerColorInfo()
        {
            // Starts from the normal ByLayer entry and then overrides only its swatch with
            // m_byLayerColor.
            LayerMetaInfo info = GetColorInfoFromIndex(256);

            if (info == null || m_byLayerColor == null)
                return info;

            // A TILEMODE value of 0 is taken to mean a layout tab.
            bool isLayoutTab = Convert.ToInt32(Application.GetSystemVariable("TILEMODE")) == 0;

            // Indexes 7 and 255 are swapped for black on a layout and white otherwise. The
            // replacement is stored back in the field, so later calls see an RGB colour and skip
            // this branch.
            if (m_byLayerColor.ColorIndex == 7 || m_byLayerColor.ColorIndex == 255)
            {
                if (isLayoutTab)
                {
                    m_byLayerColor = ZwSoft.ZwCAD.Colors.Color.FromRgb(0, 0, 0);
                }
                else
                {
                    m_byLayerColor = ZwSoft.ZwCAD.Colors.Color.FromRgb(255, 255, 255);
                }
            }

            if (info != null)
            {
                info.LayerColor = System.Windows.Media.Color.FromArgb(m_byLayerColor.ColorValue.A,
                                                                  m_byLayerColor.ColorValue.R,
                                                                  m_byLayerColor.ColorValue.G,
                                                                  m_byLayerColor.ColorValue.B);
            }

            return info;
        }

        /// <summary>
        /// 获取显示颜色
        /// </summary>
        /// <returns></returns>
        public LayerMetaInfo GetDisplayColorInfo()
        {
            if (ZwDocNet.CurDwg() == null)
                return null;

            ZwSoft.ZwCAD.Colors.Color color = null;

            // Both branches refresh m_byLayerColor: a selection uses its shared colour and layer,
            // otherwise Cecolor and the current layer are used.
            if (ZwDocNet.IsObjectSelected())
            {
                color = GetColorOfSelectedObjects();
            }
            else
            {
                Database currentDb = Application.DocumentManager.MdiActiveDocument.Database;
                color = currentDb.Cecolor;
                m_byLayerColor = GetColorOfLayer(currentDb.Clayer);
            }

            // Returns null when color is null, which happens when the selection yields no common
            // colour.
            return ZwColorNet.GetColorInfoFromZcadColor(color);
        }

        /// <summary>
        /// 获取选中对象的颜色
        /// </summary>
        /// <returns></returns>
        public ZwSoft.ZwCAD.Colors.Color GetColorOfSelectedObjects()
        {
            // Stays null for no drawing, an empty selection or no active document, and also when
            // the selection's shared colour has ColorMethod.None.
            ZwSoft.ZwCAD.Colors.Color zcColor = null;
            if (ZwDocNet.CurDwg() == null)
                return zcColor;

            if (ZwDocNet.ImpliedSelection == null || ZwDocNet.ImpliedSelection.Count <= 0)
                return zcColor;

            ZwSoft.ZwCAD.Colors.Color sameColor = null;
            ObjectId sameLayerId = ObjectId.Null;
            ZwSoft.ZwCAD.Colors.Color sameLayerColor = null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return zcColor;

            Database dwg = doc.Database;

            // The shared colour, layer and layer colour all come from the selection's uniform-info
            // object.
            sameColor = ZwDocNet.ImpliedSelUniformInfos.getSameColor();
            sameLayerId = ZwDocNet.ImpliedSelUniformInfos.getSameLayerId();
            sameLayerColor = ZwDocNet.ImpliedSelUniformInfos.getSameLayerColor();

            // ColorMethod.None means no common colour. The result stays null, but the ByLayer
            // colour is still taken from the common layer, or else from the current layer.
            if (sameColor.ColorMethod == ColorMethod.None)
            {
                if (sameLayerId == ObjectId.Null)
                {
                    m_byLayerColor = GetColorOfLayer(dwg.Clayer);
                }
                else
                {
                    m_byLayerColor = GetColorOfLayer(sameLayerId);
                }
            }
            else
            {
                zcColor = sameColor;

                // The ByLayer colour comes from the common layer first, then from the reported
                // common layer colour, and last from the current layer.
                if (sameLayerId != ObjectId.Null)
                {
                    m_byLayerColor = GetColorOfLayer(sameLayerId);
                }
                else if (sameLayerColor.ColorMethod != ColorMethod.None)
                {
                    m_byLayerColor = sameLayerColor;
                }
                else
                {
                    m_byLayerColor = GetColorOfLayer(dwg.Clayer);
                }
            }
            return zcColor;
        }

        // 设置颜色值
        public void SetColor(LayerMetaInfo info)
        {
            if (ZwDocNet.CurDwg() == null)
                return;

            // The type test rejects a null zcColor as well as anything that is not a ZwCAD colour.
            if (info == null || !(info.zcColor is ZwSoft.ZwCAD.Colors.Color))
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return;

            // The document lock is held for the whole transaction, so the database writes inside
            // it are permitted.
            using (doc.LockDocument())
            {
                using (Transaction ts = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        if (ZwDocNet.IsObjectSelected())
                        {
                            // Locked objects and objects on locked layers are removed from the
                            // implied selection, and their counts are reported, before any entity
                            // is recoloured.
                            int removeLockCount = 0;
                            int removeLayerLockCount = 0;
                            ZwDocNet.RemoveLockedObjects(ts, ref removeLockCount);
                            ZwDocNet.RemoveObjectsOnLockedLayer(ts, ref removeLayerLockCount);
                            ZwDocNet.ExcludeObjectMessageBox(removeLockCount, removeLayerLockCount);
                            foreach (ObjectId id in ZwDocNet.ImpliedSelection.GetObjectIds())
                            {
                                // Objects in a long transaction are skipped, and ids that do not
                                // open as an Entity are ignored.
                                if (Utils.IsObjectsNotInLongTrans(id))
                                {
                                    Entity ent = ts.GetObject(id, OpenMode.ForWrite) as Entity;
                                    if (null != ent)
                                    {
                                        ent.Color = info.zcColor as ZwSoft.ZwCAD.Colors.Color;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no selection, Cecolor changes only when
                            // IsSelectObjectsInPickFirst returns false.
                            if (!Utils.IsSelectObjectsInPickFirst())
                            {
                                doc.Database.Cecolor = info.zcColor as ZwSoft.ZwCAD.Colors.Color;
                            }
                        }
                        // Committing first lets SynchZcadDisplay reflect the new colours.
                        ts.Commit();

                        Utils.SynchZcadDisplay();
                    }
                    catch
                    {
                        // Any exception aborts the transaction, so none of its changes are kept,
                        // and no message is shown.
                        ts.Abort();
                    }
                }
                
            }
        }

        // 获取颜色值
        static public ZwSoft.ZwCAD.Colors.Color GetColorOfLayer(ObjectId layerId)
        {
            // Uses Open and Close instead of a transaction. It returns null for no drawing, an
            // invalid id, a non-layer object, or any exception.
            ZwSoft.ZwCAD.Colors.Color zcColor = null;
            if (ZwDocNet.CurDwg() == null || !layerId.IsValid)
                return zcColor;

            LayerTableRecord ltr = null;
            try
            {
                DBObject obj = layerId.Open(OpenMode.ForRead);
                if (obj == null)
                    return zcColor;

                ltr = obj as LayerTableRecord;
                if (ltr == null)
                {
                    // The non-layer object is closed here because the finally block closes only
                    // ltr.
                    obj.Close();
                    return zcColor;
                }

                zcColor = ltr.Color;
            }
            catch
            {
            }
            finally
            {
                ltr?.Close();
            }
            
            return zcColor;
        }

        /// <summary>
        /// The dialog starts at the selection's common colour, which may be null, or at Cecolor.
        /// Cancelling (a null result) does nothing. A chosen colour is turned into an entry and
        /// passed to SetColor, which picks selection or Cecolor by the same test.
        /// </summary>
        public void SetColorFromColorDialog()
        {
            if (ZwDocNet.CurDwg() == null)
                return;

            ZwSoft.ZwCAD.Colors.Color zcInitColor = null;
            ZwSoft.ZwCAD.Colors.Color zcColor = null;
            LayerMetaInfo info = null;

            if (ZwDocNet.IsObjectSelected())
            {
                zcInitColor = GetColorOfSelectedObjects();
            }
            else
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (null == doc)
                    return;

                zcInitColor = doc.Database.Cecolor;
            }

            zcColor = ZwNetBase.GetColorFromColorDialog(zcInitColor, true);
            if (null == zcColor)
                return;

            info = GetColorInfoFromZcadColor(zcColor);
            if (info == null)
                return;

            SetColor(info);
        }
    }
}
