/*
 * Bridges the ribbon's layer controls to the drawing database. It reads layer table records into
 * ZwRibbonBase.LayerInfo objects for display and writes user edits back. Read paths open records
 * directly with Open/Close and close them in finally blocks. SetLayer and ModifyLayer lock the
 * active document and work inside a transaction that is committed only on success.
 * GetDisplayLayerId decides which layer is shown, preferring the selection's layer over the
 * current one, while TILEMODE decides whether viewport overrides and black or white substitutes
 * apply to colors.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Internal;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace GarreBex
{
    public class ZwLayerNet
    {

        ZwRibbonBase.CWpfMessageCenter m_MsgCenter = ZwRibbonBase.ZwWpfHelp.m_MsgCenter;

        ZwRibbonBase.LayerInfo m_Clayer = null;

        public bool NeedSetValue
        {
            get;
            set;
        }

        public bool NeedUpdateContent
        {
            get;
            set;
        }

        /// <summary>
        /// Both flags start true for each new instance.
        /// </summary>
        public ZwLayerNet()
        {
            NeedSetValue = true;
            this.NeedUpdateContent = true;
        }

        /// <summary>
        /// Resolves the layer to show (the selection's layer or the current layer) and converts it;
        /// yields null when that id is Null or invalid.
        /// </summary>
        public ZwRibbonBase.LayerInfo GetDisplayLayerInfo()
        {
            ObjectId layId = GetDisplayLayerId();
            return GetLayerInfoById(layId);
        }

        /// <summary>
        /// Accepts a boxed id from untyped callers; anything that is not an ObjectId, including
        /// null, gives null without touching the database.
        /// </summary>
        public ZwRibbonBase.LayerInfo GetLayerInfoByIdObj(Object layerId)
        {
            if (null == layerId || !(layerId is ObjectId))
            {
                return null;
            }
            return GetLayerInfoById((ObjectId)layerId);
        }

        /// <summary>
        /// Builds a LayerInfo for one layer, returning null for a Null or invalid id, no drawing, a
        /// failed open, or an object that is not a layer record. If an exception is thrown after
        /// info has been created, the empty catch lets the partly filled object be returned.
        /// </summary>
        public ZwRibbonBase.LayerInfo GetLayerInfoById(ObjectId layerId)
        {
            if (layerId == ObjectId.Null || !layerId.IsValid)
            {
                return null;
            }

            if (ZwDocNet.CurDwg() == null)
            {
                return null;
            }

            LayerTableRecord layerTableRecord = null;
            ZwRibbonBase.LayerInfo info = null;
            try
            {
                // Opened with Open/Close rather than a transaction, so each path must close it:
                // the non-layer branch closes obj directly and the finally block closes the layer
                // record.
                DBObject obj = layerId.Open(OpenMode.ForRead);
                if (null == obj)
                {
                    return info;
                }

                layerTableRecord = obj as LayerTableRecord;
                if (null == layerTableRecord)
                {
                    obj.Close();
                    return info;
                }

                info = new ZwRibbonBase.LayerInfo();
                bool bOverride = false;
                Color clay = null;
                // TILEMODE 0 means a layout is active; then both the color and the override flag
                // come from this layer's overrides in the editor's current viewport instead of the
                // layer's own color.
                bool bIsLayout = (Convert.ToInt32(Application.GetSystemVariable("TILEMODE")) == 0);
                if (bIsLayout)
                {
                    clay = layerTableRecord.GetViewportOverrides(
                                    Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId).Color;
                    bOverride = layerTableRecord.HasViewportOverrides(
                                    Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId);
                }
                else
                {
                    clay = layerTableRecord.Color;
                }
                // Color indexes 7 and 255 are replaced with a fixed RGB: black in a layout, white
                // in model space. Example: a layer with index 7 in model space becomes
                // FromRgb(255,255,255), so LayerColor gets R=G=B=255.
                if (clay.ColorIndex == 7 || clay.ColorIndex == 255)
                {
                    if (bIsLayout)
                    {
                        clay = Color.FromRgb(0, 0, 0);
                    }
                    else
                    {
                        clay = Color.FromRgb(255, 255, 255);
                    }
                }
                // Copies the alpha and RGB channels of the chosen color's ColorValue into a WPF
                // color.
                info.LayerColor = System.Windows.Media.Color.FromArgb(clay.ColorValue.A, clay.ColorValue.R, clay.ColorValue.G, clay.ColorValue.B);
                info.ObjectId = layerId;
                info.LayerName = layerTableRecord.Name;
                info.IsSwitchOn = !layerTableRecord.IsOff;
                info.IsFrozen = layerTableRecord.IsFrozen;
                info.IsLocked = layerTableRecord.IsLocked;
                info.IsModified = layerTableRecord.IsModified;
                // Stays false in model space, because only the layout branch queries
                // HasViewportOverrides.
                info.IsOverride = bOverride;
                info.IsLayFrozen = ZwDocNet.IsVpFrozen(layerTableRecord);
            }
            catch
            {
            }
            finally
            {
                if (null != layerTableRecord)
                {
                    layerTableRecord.Close();
                }
            }

            return info;
        }

        /// <summary>
        /// Looks the name up in the layer table and delegates to GetLayerInfoById; returns null for
        /// no drawing, a failed open, or any exception, including one thrown by the name lookup.
        /// </summary>
        public ZwRibbonBase.LayerInfo GetLayerInfoByName(string layerName)
        {
            Database pDb = ZwDocNet.CurDwg();
            if (null == pDb)
            {
                return null;
            }

            LayerTable layerTab = null;
            try
            {
                DBObject obj = pDb.LayerTableId.Open(OpenMode.ForRead);

                if (null == obj)
                {
                    return null;
                }

                layerTab = obj as LayerTable;
                if (null == layerTab)
                {
                    obj.Close();
                    return null;
                }

                // The table stays open for read while GetLayerInfoById opens the record; the
                // finally block closes the table only after that call has produced the return
                // value.
                ObjectId layId = layerTab[layerName];

                return GetLayerInfoById(layId);
            }
            catch
            {
            }
            finally
            {
                if (null != layerTab)
                {
                    layerTab.Close();
                }
            }

            return null;
        }

        /// <summary>
        /// Collects a LayerInfo for each id in the current filtered layer list, using the same
        /// color rules as GetLayerInfoById. The result is never null: with no drawing it is empty,
        /// and if listing fails the layers gathered so far are returned.
        /// </summary>
        public List<ZwRibbonBase.LayerInfo> GetAllLayersFromDb()
        {
            List<ZwRibbonBase.LayerInfo> lstInfo = new List<ZwRibbonBase.LayerInfo>();

            Database pDb = ZwDocNet.CurDwg();
            if (null == pDb)
            {
                return lstInfo;
            }

            // TILEMODE is read once, so every layer in the list is converted under the same
            // model/layout decision.
            bool bIsLayout = (Convert.ToInt32(Application.GetSystemVariable("TILEMODE")) == 0);
            try
            {
                ObjectIdCollection ids = Utilities.GetCurrentFilteredLayerList(pDb);
                for (int i = 0; i < ids.Count; i++)
                {
                    ObjectId layId = ids[i];
                    LayerTableRecord layerTableRecord = null;

                    // A per-layer try: a layer that fails to open or convert is skipped and the
                    // loop moves on to the next id.
                    try
                    {
                        DBObject obj = layId.Open(OpenMode.ForRead);
                        if (null == obj)
                        {
                            continue;
                        }
                        layerTableRecord = obj as LayerTableRecord;
                        if (null == layerTableRecord)
                        {
                            obj.Close();
                            continue;
                        }

                        bool bOverride = false;
                        Color clay = null;
                        if (bIsLayout)
                        {
                            clay = layerTableRecord.GetViewportOverrides(
                                            Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId).Color;
                            bOverride = layerTableRecord.HasViewportOverrides(
                                            Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId);
                        }
                        else
                        {
                            clay = layerTableRecord.Color;
                        }
                        if (clay.ColorIndex == 7 || clay.ColorIndex == 255)
                        {
                            if (bIsLayout)
                            {
                                clay = Color.FromRgb(0, 0, 0);
                            }
                            else
                            {
                                clay = Color.FromRgb(255, 255, 255);
                            }
                        }
                        ZwRibbonBase.LayerInfo info = new ZwRibbonBase.LayerInfo();
                        info.LayerColor = System.Windows.Media.Color.FromArgb(clay.ColorValue.A, clay.ColorValue.R, clay.ColorValue.G, clay.ColorValue.B);
                        info.ObjectId = layId;
                        info.LayerName = layerTableRecord.Name;
                        info.IsSwitchOn = !layerTableRecord.IsOff;
                        info.IsFrozen = layerTableRecord.IsFrozen;
                        info.IsLocked = layerTableRecord.IsLocked;
                        info.IsModified = layerTableRecord.IsModified;
                        info.IsLayFrozen = ZwDocNet.IsVpFrozen(layerTableRecord);
                        info.IsOverride = bOverride;
                        lstInfo.Add(info);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (null != layerTableRecord)
                        {
                            layerTableRecord.Close();
                        }
                    }
                }
            }
            catch
            {
            }

            return lstInfo;
        }

        /// <summary>
        /// When objects are selected, uses the layer id reported for the implied selection;
        /// otherwise falls back to the drawing's current layer.
        /// </summary>
        public ObjectId GetDisplayLayerId()
        {
            ObjectId layId = ObjectId.Null;
            if (ZwDocNet.IsObjectSelected())
            {
                layId = GetLayerIdOfSelectedObjects();
            }
            else
            {
                layId = GetCurrentLayerId();
            }

            return layId;
        }

        /// <summary>
        /// Reads Database.Clayer; returns ObjectId.Null when there is no drawing or the read
        /// throws.
        /// </summary>
        public ObjectId GetCurrentLayerId()
        {
            ObjectId layId = ObjectId.Null;

            if (ZwDocNet.CurDwg() == null)
            {
                return layId;
            }

            Database pDb = ZwDocNet.CurDwg();
            try
            {
                layId = pDb.Clayer;
            }
            catch
            {
            }

            return layId;
        }

        /// <summary>
        /// Returns the layer's name, or null for no drawing, a failed open, a non-layer object or
        /// an exception.
        /// </summary>
        public string GetLayerNameByLayerId(ObjectId layerId)
        {
            string layName = null;

            if (ZwDocNet.CurDwg() == null)
            {
                return layName;
            }

            LayerTableRecord layerTableRecord = null;
            try
            {
                DBObject obj = layerId.Open(OpenMode.ForRead);
                if (null == obj)
                {
                    return layName;
                }

                layerTableRecord = obj as LayerTableRecord;
                if (null == layerTableRecord)
                {
                    obj.Close();
                    return layName;
                }
                layName = layerTableRecord.Name;
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (null != layerTableRecord)
                {
                    layerTableRecord.Close();
                }
            }

            return layName;
        }

        /// <summary>
        /// Returns ObjectId.Null with no drawing; otherwise whatever
        /// ImpliedSelUniformInfos.getSameLayerId reports for the selection.
        /// </summary>
        public ObjectId GetLayerIdOfSelectedObjects()
        {
            ObjectId layId = ObjectId.Null;

            if (ZwDocNet.CurDwg() == null)
            {
                return layId;
            }

            layId = ZwDocNet.ImpliedSelUniformInfos.getSameLayerId();
            return layId;
        }

        /// <summary>
        /// Applies a layer choice from the ribbon: with objects selected it moves them onto the
        /// layer, otherwise it makes the layer current. All work runs under a document lock and one
        /// transaction, and returning before Commit leaves the changes uncommitted. Only ZwCAD
        /// runtime exceptions become false; other exception types propagate to the caller.
        /// </summary>
        public bool SetLayer(ZwRibbonBase.LayerInfo info)
        {
            // info.ObjectId is typed as object, so it is type-checked before unboxing; a Null id
            // or no open drawing rejects the request.
            if (!(info.ObjectId is ObjectId) || (ObjectId)info.ObjectId == ObjectId.Null || ZwDocNet.CurDwg() == null)
            {
                return false;
            }

            ObjectId layId = (ObjectId)info.ObjectId;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
            {
                return false;
            }

            using (DocumentLock dl = doc.LockDocument())
            {
                using (Transaction ts = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // Opened for read only, because the record is just inspected here and
                        // never modified.
                        LayerTableRecord layRcd = ts.GetObject(layId, OpenMode.ForRead) as LayerTableRecord;
                        if (null == layRcd)
                        {
                            return false;
                        }

                        int lockNum = 0;
                        int layerLockNum = 0;
                        // Both removal calls report counts through ref parameters, and
                        // ExcludeObjectMessageBox receives the two totals; they run before the
                        // selection is read below.
                        ZwDocNet.RemoveLockedObjects(ts, ref lockNum);
                        ZwDocNet.RemoveObjectsOnLockedLayer(ts, ref layerLockNum);
                        ZwDocNet.ExcludeObjectMessageBox(lockNum, layerLockNum);
                        if (ZwDocNet.IsObjectSelected())
                        {
                            ObjectId[] objIds = ZwDocNet.ImpliedSelection.GetObjectIds();
                            foreach (ObjectId objId in objIds)
                            {
                                // Objects that fail the long-transaction check keep their layer;
                                // non-entities and entities already on the target layer are left
                                // untouched.
                                if (Utils.IsObjectsNotInLongTrans(objId))
                                {
                                    Entity ent = ts.GetObject(objId, OpenMode.ForWrite) as Entity;
                                    if (null == ent || ent.LayerId == layId)
                                    {
                                        continue;
                                    }
                                    ent.LayerId = layId;
                                }
                            }

                            //如果当前图层冻结或关闭
                            if (layRcd.IsFrozen || layRcd.IsOff)
                            {
                                // The objects have already been moved even though the layer is
                                // frozen or off. The selection is then cleared, and the warning
                                // reports objIds.Length, the count taken before clearing.
                                doc.Editor.SetImpliedSelection(null);

                                string strMsg = SupportResourceUtil.GetString("ID_RB3822"); //图层已被冻结或关闭，选定的对象将会从当前选择集中删除。
                                string strMsgfmt = SupportResourceUtil.GetString("ID_RB3826"); //当前共选定 {0} 个对象。
                                strMsg += System.String.Format(strMsgfmt, objIds.Length);
                                string strTitle = SupportResourceUtil.GetString("ID_RB3823"); //警告
                                MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        else
                        {
                            // Without a pick-first selection the layer becomes current, except
                            // frozen or xref-dependent layers, which get a message and false. If a
                            // pick-first selection exists but IsObjectSelected was false, nothing
                            // changes and an empty transaction is committed.
                            if (!Utils.IsSelectObjectsInPickFirst())
                            {
                                if (layRcd.IsFrozen || layRcd.IsDependent)
                                {
                                    string strMsg = SupportResourceUtil.GetString("ID_RB3824"); //图层已被系统冻结或外部参照图层不能变为当前图层
                                    string strTitle = SupportResourceUtil.GetString("ID_RB3825"); //系统消息
                                    MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return false;
                                }

                                //修改当前图层
                                doc.Database.Clayer = layId;
                            }
                        }

                        // Commit comes before the display sync so the refresh sees the new layer
                        // assignments or current layer.
                        ts.Commit();
                        Utils.SynchZcadDisplay();

                    }
                    catch (ZwSoft.ZwCAD.Runtime.Exception)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public ZwRibbonBase.LayerInfo GetCurrentLayer()
        {
            return m_Clayer;
        }

        /// <summary>
        /// Applies one property change chosen by info.nIndex: 0 on/off, 1 freeze, 2 lock, 4 color
        /// via a dialog, 5 freeze in the current viewport. Any other index changes nothing but
        /// still commits and reports success. The record is opened for write under a document lock
        /// and transaction.
        /// </summary>
        public bool ModifyLayer(ZwRibbonBase.LayerInfo info)
        {
            bool bRet = false;
            bool bFocus = false;
            if (ZwDocNet.CurDwg() == null || !(info.ObjectId is ObjectId))
            {
                return false;
            }

            ObjectId layId = (ObjectId)info.ObjectId;
            if (layId == ObjectId.Null || !layId.IsValid)
            {
                return false;
            }


            // Computed once up front; both the off confirmation and the freeze refusal depend on
            // whether the edited layer is the current one.
            bool bIsCurLay = false;
            if (layId == GetCurrentLayerId())
            {
                bIsCurLay = true;
            }

            bool bRegen = false;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
            {
                return false;
            }

            try
            {
                using (DocumentLock dl = doc.LockDocument())
                {
                    using (Transaction ts = doc.TransactionManager.StartTransaction())
                    {
                        LayerTableRecord layRcd = ts.GetObject(layId, OpenMode.ForWrite) as LayerTableRecord;
                        if (null == layRcd)
                        {
                            return false;
                        }
                        bool bIsLayFrozen = false;
                        // This inner catch takes every exception from the edit, regen and commit,
                        // aborts the transaction and sets false. The outer catch therefore only
                        // sees runtime exceptions raised while locking, starting the transaction
                        // or opening the record.
                        try
                        {
                            switch (info.nIndex)
                            {
                                case 0:
                                    {
                                        // Turning off the current layer needs a Yes from the user;
                                        // any other answer returns false before Commit, so IsOff
                                        // is not changed.
                                        if (bIsCurLay && !info.IsSwitchOn)
                                        {
                                            string strMsg = SupportResourceUtil.GetString("ID_RB3788"); //您确定要将当前图层关闭吗？
                                            string strTitle = SupportResourceUtil.GetString("ID_RB3787"); //确认关闭
                                            if (DialogResult.Yes != MessageBox.Show(strMsg, strTitle,
                                                                                      MessageBoxButtons.YesNo))
                                            {
                                                return false;
                                            }
                                            bFocus = true;
                                        }
                                        layRcd.IsOff = !info.IsSwitchOn;
                                        bRegen = true;
                                    }
                                    break;
                                case 1:
                                    {
                                        // The current layer may not be frozen: the user is warned
                                        // and false is returned before the record changes.
                                        if (bIsCurLay && info.IsFrozen)
                                        {
                                            string strMsg = SupportResourceUtil.GetString("ID_RB3790"); //图层已被当作当前图层。
                                            string strTitle = SupportResourceUtil.GetString("ID_RB3789"); //警告
                                            MessageBox.Show(strMsg, strTitle);
                                            bFocus = true;
                                            return false;
                                        }
                                        layRcd.IsFrozen = info.IsFrozen;
                                        bRegen = true;
                                    }
                                    break;
                                case 2:
                                    {
                                        layRcd.IsLocked = info.IsLocked;
                                        bRegen = true;
                                    }
                                    break;
                                case 4:
                                    {
                                        // Opens the color dialog seeded with the layer's color; a
                                        // null result leaves the color alone. On a choice,
                                        // info.LayerColor is refreshed from the stored color so
                                        // the caller sees it. This case never sets bRegen.
                                        Color color = ZwNetBase.GetColorFromColorDialog(
                                            ZwColorNet.GetColorOfLayer(layId), false);
                                        if (null != color)
                                        {
                                            layRcd.Color = color;
                                            info.LayerColor = System.Windows.Media.Color.FromArgb(layRcd.Color.ColorValue.A,
                                                                                                    layRcd.Color.ColorValue.R,
                                                                                                    layRcd.Color.ColorValue.G,
                                                                                                    layRcd.Color.ColorValue.B);
                                        }
                                        bFocus = true;
                                    }
                                    break;
                                case 5:
                                    {
                                        ZwSoft.ZwCAD.EditorInput.Editor ed = doc.Editor;
                                        // The current viewport is opened for write, skipping
                                        // erased objects and forcing the open even on a locked
                                        // layer. With a Null viewport id or a non-viewport object,
                                        // nothing is frozen or thawed and bRegen stays false.
                                        ZwSoft.ZwCAD.DatabaseServices.Viewport vp = ed.CurrentViewportObjectId != ObjectId.Null ? ts.GetObject(ed.CurrentViewportObjectId, OpenMode.ForWrite, false, true) as ZwSoft.ZwCAD.DatabaseServices.Viewport : null;
                                        if (null != vp)
                                        {
                                            // The freeze and thaw methods take an enumerator, so
                                            // the single id is wrapped in an array.
                                            ObjectId[] layerIds = { layId };
                                            if (info.IsLayFrozen)
                                            {
                                                vp.FreezeLayersInViewport(layerIds.GetEnumerator());
                                            }
                                            else
                                            {
                                                vp.ThawLayersInViewport(layerIds.GetEnumerator());
                                            }
                                            bRegen = true;
                                            bIsLayFrozen = info.IsLayFrozen;
                                        }
                                        break;
                                    }
                                default:
                                    break;
                            }

                            bRet = true;

                            // Checks the record's state after the edit, so the selection is also
                            // cleared when a layer that was already frozen or off just had its
                            // lock or color changed.
                            if ((layRcd.IsFrozen || layRcd.IsOff) || bIsLayFrozen)
                            {
                                doc.Editor.SetImpliedSelection(null);
                            }

                            if (bRegen)
                            {
                                // Only cases that set bRegen (0, 1, 2 and a viewport-found case 5)
                                // regenerate, and only for this one layer.
                                Utilities.RegenLayers(new ObjectId[] { layId }, 1);
                            }
                            ts.Commit();

                        }
                        catch
                        {
                            bRet = false;
                            ts.Abort();
                        }


                    }

                }
            }
            catch (ZwSoft.ZwCAD.Runtime.Exception ex)
            {
                // Runtime exceptions from the outer scope are logged through the C++ wrapper with
                // the method name as a prefix, and the method then returns the current bRet.
                string strLog = "GarreBex.ZwLayerNet.ModifyLayer: ";
                if (ex != null)
                {
                    string strExp = ex.ToString();
                    if (!String.IsNullOrEmpty(strExp))
                    {
                        strLog += strExp;
                    }
                }

                CppInteropWrapper.CMCppWrapper cmCppWrapper = new CppInteropWrapper.CMCppWrapper();
                cmCppWrapper.recordRibbonException(strLog);
            }

            // Focus goes back to the drawing view only after a successful edit that set bFocus,
            // which is the confirmed off case or the color case; any success syncs the display.
            if (bRet)
            {
                if (bFocus)
                {
                    Utils.SetFocusToDwgView();
                }
                Utils.SynchZcadDisplay();
            }

            return bRet;
        }

        /// <summary>
        /// Builds a LayerInfo from the record's own color, without viewport overrides or the 7/255
        /// substitution used elsewhere. ObjectId and IsOverride are left unset. Returns null for a
        /// non-ObjectId argument or a non-layer object, but an empty LayerInfo when there is no
        /// drawing or an open fails.
        /// </summary>
        public ZwRibbonBase.LayerInfo GetLayerById(Object sId)
        {
            if (!(sId is ObjectId))
            {
                return null;
            }

            ZwRibbonBase.LayerInfo info = new ZwRibbonBase.LayerInfo();

            if (ZwDocNet.CurDwg() == null)
            {
                return info;
            }

            Database pDb = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId layerID = (ObjectId)sId;
            object varTilemode = Application.GetSystemVariable("TILEMODE");
            LayerTableRecord ltrRecord = null;
            LayerTableRecord ltrLayerZero = null;
            try
            {
                DBObject obj = layerID.Open(OpenMode.ForRead);
                // Layer 0 is opened too so it can be recognized below. The failure branch closes
                // whichever object did open, and finally closes both records.
                DBObject objLayerZero = pDb.LayerZero.Open(OpenMode.ForRead);
                if (null == obj || null == objLayerZero)
                {
                    if (null != obj)
                    {
                        obj.Close();
                    }
                    if (null != objLayerZero)
                    {
                        objLayerZero.Close();
                    }
                    return info;
                }

                ltrRecord = obj as LayerTableRecord;
                ltrLayerZero = objLayerZero as LayerTableRecord;

                if (null == ltrRecord)
                {
                    obj.Close();
                    return null;
                }

                info.LayerColor = System.Windows.Media.Color.FromArgb(ltrRecord.Color.ColorValue.A,
                                                                        ltrRecord.Color.ColorValue.R,
                                                                        ltrRecord.Color.ColorValue.G,
                                                                        ltrRecord.Color.ColorValue.B);
                // In a layout, layer 0 alone is shown black but keeps its alpha; the two ids are
                // compared by their string forms, ignoring case.
                if (Convert.ToInt32(varTilemode) == 0)
                {
                    if (string.Compare(ltrLayerZero.ObjectId.ToString(), ltrRecord.ObjectId.ToString(), true) == 0)
                    {
                        info.LayerColor = System.Windows.Media.Color.FromArgb(ltrRecord.Color.ColorValue.A, 0, 0, 0);
                    }
                }

                info.LayerName = ltrRecord.Name;
                info.IsSwitchOn = !ltrRecord.IsOff;
                info.IsFrozen = ltrRecord.IsFrozen;
                info.IsLocked = ltrRecord.IsLocked;
                info.IsModified = ltrRecord.IsModified;
                info.IsLayFrozen = ZwDocNet.IsVpFrozen(ltrRecord);

            }
            catch
            {
            }
            finally
            {
                if (null != ltrRecord)
                {
                    ltrRecord.Close();
                }
                if (null != ltrLayerZero)
                {
                    ltrLayerZero.Close();
                }
            }

            return info;
        }
    }
}
