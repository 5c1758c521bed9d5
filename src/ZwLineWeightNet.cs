/*
 * Supplies a lineweight control with its list of choices, preview bitmaps and the value to show,
 * and applies a chosen lineweight either to the pick-first selection or to the drawing's current
 * lineweight. GetAllLineWeights builds the entries; each one carries a native bitmap handle that
 * the caller frees through ReleaseBitmap. GetDisplayLineWeight and GetLineWeightOfSelectedObjects
 * both refresh m_byLayerLineWeight, so GetByLayerLWBitmap draws whatever layer lineweight the last
 * of those calls cached. (LineWeight)(-4) serves throughout as the result when no lineweight can
 * be found.
 */
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Colors;
using ZwRibbonBase;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;
using ApplicationException = System.ApplicationException;
using DrawingColor = System.Drawing.Color;

namespace GarreBex
{
    public class ZwLineWeightNet
    {
        /// <summary>
        /// Lineweight of the layer that ByLayer resolves to for the current selection or drawing.
        /// It can hold the -4 result when the layer lookup fails.
        /// </summary>
        private LineWeight m_byLayerLineWeight;

        public bool NeedSetValue { set; get; }

        public ZwLineWeightNet()
        {
            NeedSetValue = true;
        }

        public bool IsValidLineWeight(int lw)
        {
            // Only named members of LineWeight pass this check, so a width between two defined
            // values is rejected.
            return Enum.IsDefined(typeof(LineWeight), lw);
        }

        public List<LineWeightInfo> GetAllLineWeights()
        {
            List<LineWeightInfo> infos = new List<LineWeightInfo>();
            LineWeightConverter LWConverter = new LineWeightConverter();

            LineWeight[] LWs = (LineWeight[])Enum.GetValues(typeof(LineWeight));
            foreach (LineWeight item in LWs)
            {
                LineWeightInfo tempInfo = new LineWeightInfo();
                tempInfo.LWName = LWConverter.ConvertToString(item);
                tempInfo.LWValue = (int)item;
                // The handle is allocated here and stays owned by the entry until ReleaseBitmap is
                // called.
                tempInfo.hBitmap = GetBitmapForLineWeight(item);
                // Each negative value is inserted at index 0, so the negatives end up ahead of all
                // widths and in reverse of the order Enum.GetValues produced them.
                if (tempInfo.LWValue >= 0)//非ByLayer和ByBlock
                    infos.Add(tempInfo);
                else//ByLayer和ByBlock放在toplist当中
                    infos.Insert(0, tempInfo);
            }
            return infos;
        }

        public void UpdateLWName(LineWeightInfo info)
        {
            // A null or undefined entry is left untouched rather than given a converter name.
            if (info == null || !IsValidLineWeight(info.LWValue))
                return;

            LineWeightConverter LWConverter = new LineWeightConverter();
            info.LWName = LWConverter.ConvertToString((LineWeight)info.LWValue);
        }

        private IntPtr GetBitmapForLineWeight(LineWeight LW)
        {
            if (!IsValidLineWeight((int)LW))
                return IntPtr.Zero;

            return Utilities.DrawLWeightBitmap(LW);
        }

        public void ReleaseBitmap(LineWeightInfo info)
        {
            if (info != null && info.hBitmap != IntPtr.Zero)
            {
                Utilities.ReleaseBitmap(info.hBitmap);
                // Zeroing the handle makes a second release of the same entry do nothing.
                info.hBitmap = IntPtr.Zero;
            }
        }

        public LineWeight GetLineWeightOfSelectedObjects()
        {
            LineWeight rtnLW = (LineWeight)(-4);

            if (null == ZwDocNet.CurDwg())
                return rtnLW;

            if (null == ZwDocNet.ImpliedSelection)
                return rtnLW;
            int SelObjectCount = ZwDocNet.ImpliedSelection.Count;
            // An empty or missing pick-first selection yields -4 and leaves the cached layer
            // lineweight unchanged.
            if (0 >= SelObjectCount)
                return rtnLW;

            LineWeight tempLW = (LineWeight)(-4);
            ObjectId sameLayerId = ObjectId.Null;
            ObjectId byLayerSourceLayerId = ObjectId.Null;

            Database db = ZwDocNet.CurDwg();

            sameLayerId = ZwDocNet.ImpliedSelUniformInfos.getSameLayerId();
            tempLW = ZwDocNet.ImpliedSelUniformInfos.getSameLineWeight();
            if (LineWeight.ByLayer == tempLW)
                byLayerSourceLayerId = sameLayerId;

            // If the selection shares one layer, that layer's lineweight is cached; otherwise the
            // current layer (Clayer) is used.
            if (sameLayerId != ObjectId.Null)
                m_byLayerLineWeight = GetLineWeightOfLayer(sameLayerId);
            else
                m_byLayerLineWeight = GetLineWeightOfLayer(db.Clayer);

            // Only results above -4 are returned. For example, a selection that is all ByLayer on
            // one layer returns ByLayer, and the cache holds that layer's width.
            if ((LineWeight)(-4) < tempLW)
            {
                rtnLW = tempLW;
                if (byLayerSourceLayerId != ObjectId.Null)
                    m_byLayerLineWeight = GetLineWeightOfLayer(byLayerSourceLayerId);
            }
            return rtnLW;
        }

        /// <summary>
        /// Uses Open and Close outside any transaction. It returns -4 when there is no drawing, the
        /// id is null or invalid, the object is not a layer, or any exception occurs.
        /// </summary>
        private LineWeight GetLineWeightOfLayer(ObjectId layerId)
        {
            LineWeight rtnLW = (LineWeight)(-4);

            Database db = ZwDocNet.CurDwg();
            if (null == db)
                return rtnLW;

            if (layerId.IsNull || !(layerId.IsValid))
                return rtnLW;

            LayerTableRecord layRcd = null;
            try
            {
                DBObject dbObj = layerId.Open(OpenMode.ForRead);
                if (null == dbObj)
                    return rtnLW;

                layRcd = dbObj as LayerTableRecord;
                if (null == layRcd)
                {
                    // A non-layer object must be closed here, because the finally block only
                    // closes a layer record.
                    dbObj.Close();
                    return rtnLW;
                }
                rtnLW = layRcd.LineWeight;
            }
            catch
            {

            }
            finally
            {
                if (null != layRcd)
                    layRcd.Close();
            }
            return rtnLW;
        }

        public void SetLineWeight(LineWeightInfo info)
        {

            if (null == ZwDocNet.CurDwg())
                return;

            if (info == null || !IsValidLineWeight(info.LWValue))
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return;

            try
            {
                using (DocumentLock docLock = doc.LockDocument())
                {
                    using (Transaction trans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Locked objects and objects on locked layers are removed from the
                            // selection first, and a message reports both counts. Only the
                            // remaining entities that are not in a long transaction get the new
                            // lineweight.
                            if (ZwDocNet.IsObjectSelected())
                            {
                                int iSkipCount = 0;
                                int iLayerLockSkip = 0;
                                ZwDocNet.RemoveLockedObjects(trans, ref iSkipCount);
                                ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref iLayerLockSkip);
                                ZwDocNet.ExcludeObjectMessageBox(iSkipCount, iLayerLockSkip);
                                ObjectId[] PickIds = ZwDocNet.ImpliedSelection.GetObjectIds();
                                foreach (ObjectId id in PickIds)
                                {
                                    if (ZwSoft.ZwCAD.Internal.Utils.IsObjectsNotInLongTrans(id))
                                    {
                                        Entity pEnt = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                                        if (null == pEnt)
                                            continue;
                                        pEnt.LineWeight = (LineWeight)info.LWValue;
                                    }
                                }
                            }
                            else if (!ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst())
                            {
                                // The current lineweight changes only when nothing is selected and
                                // the pick-first check is false.
                                doc.Database.Celweight = (LineWeight)info.LWValue;
                            }
                            trans.Commit();
                            // The display is synchronised only after a successful commit.
                            ZwSoft.ZwCAD.Internal.Utils.SynchZcadDisplay();
                        }
                        catch
                        {
                            // Any failure while editing rolls back every change made in this
                            // transaction. The outer catch also swallows failures from locking the
                            // document.
                            trans.Abort();
                        }
                    }
                }
            }
            catch
            {

            }
        }

        public IntPtr GetByLayerLWBitmap()
        {
            // When the last layer lookup failed, the cached -4 is not a defined member, so no
            // bitmap is drawn.
            if (!IsValidLineWeight((int)m_byLayerLineWeight))
                return IntPtr.Zero;

            return Utilities.DrawLWeightBitmap(m_byLayerLineWeight);
        }

        public IntPtr GetDefaultLWBitmap()
        {
            return Utilities.DrawLWeightBitmap(LineWeight.ByLineWeightDefault);
        }

        public int GetDisplayLineWeight()
        {
            LineWeight rtnLW = (LineWeight)(-4);

            if (null == ZwDocNet.CurDwg())
                return (int)rtnLW;

            // With a selection, the selection's uniform lineweight is shown and the cache is
            // updated from it.
            if (ZwDocNet.IsObjectSelected())
            {
                rtnLW = GetLineWeightOfSelectedObjects();
                return (int)rtnLW;
            }

            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            rtnLW = db.Celweight;

            // Without a selection, the current lineweight is shown and ByLayer previews follow the
            // current layer.
            m_byLayerLineWeight = GetLineWeightOfLayer(db.Clayer);
            return (int)rtnLW;
        }
    }
}
