/*
 * Keeps the linetype list for a ribbon dropdown, works out which linetype to show for the
 * selection or the drawing's default (Celtype), and writes a chosen linetype back.
 * GetAllLineTypesFromDb fills the cached m_linetypeList, and GetDisplayLineType looks its result
 * up there. m_byLayerLineType holds the linetype of the layer that ByLayer resolves to and is used
 * to draw the ByLayer preview. Preview bitmaps are native handles, released through ReleaseBitmap
 * before the list is cleared or an entry's bitmap is replaced.
 */
using System;
using System.Collections.Generic;
using ZwRibbonBase;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Windows;

namespace GarreBex
{
    public class ZwLineTypeNet
    {
        /// <summary>
        /// Refreshed by GetLineTypeIdOfSelectedObjects and GetDisplayLineType. While it is Null,
        /// the ByLayer bitmap is IntPtr.Zero.
        /// </summary>
        private ObjectId m_byLayerLineType = ObjectId.Null;                  // 随图层线型，用以实现图层切换导致显示改变问题
        /// <summary>
        /// Entries are created with hBitmap zero. In this class only GetDisplayLineType gives an
        /// entry a bitmap, and only the ByLayer one.
        /// </summary>
        private List<LineTypeInfo> m_linetypeList = new List<LineTypeInfo>();

        /// <summary>
        /// 全局的线型数组
        /// </summary>
        public List<LineTypeInfo> LineTypeList
        {
            get
            {
                return m_linetypeList;
            }
            set
            {
                // Replacing the list does not release the bitmaps held by the old entries.
                m_linetypeList = value;
            }
        }

        /// <summary>
        /// 当前需要显示的线型
        /// </summary>
        public LineTypeInfo DisplayLineType
        {
            get;
            set;
        }

        /// <summary>
        /// 标记需要更新数据
        /// </summary>
        public bool NeedSetValue
        {
            get;
            set;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ZwLineTypeNet()
        {
            this.NeedSetValue = true;
        }

        /// <summary>
        /// 清除列表数组
        /// </summary>
        public void ReleaseInfoList()
        {
            // Each entry's native bitmap is freed before the entries are dropped.
            if (m_linetypeList.Count > 0)
            {
                foreach (LineTypeInfo info in m_linetypeList)
                {
                    ReleaseBitmap(info);
                }
                m_linetypeList.Clear();
            }
        }

        /// <summary>
        /// 释放Bitmap
        /// </summary>
        /// <param name="info"></param>
        public void ReleaseBitmap(LineTypeInfo info)
        {
            // A zero handle means there is nothing to free. Resetting the handle to zero
            // afterwards keeps a second call from releasing the same handle again.
            if (info == null || info.hBitmap == IntPtr.Zero)
                return;
            ZwSoft.ZwCAD.ApplicationServices.Utilities.ReleaseBitmap(info.hBitmap);
            info.hBitmap = IntPtr.Zero;
        }

        /// <summary>
        /// 从数据库取得线型列表
        /// </summary>
        /// <returns></returns>
        public List<LineTypeInfo> GetAllLineTypesFromDb()
        {
            // The same list object is cleared and refilled, so any reference kept from an earlier
            // call sees the new contents. With no drawing, it comes back empty.
            ReleaseInfoList();

            Database dwg = ZwDocNet.CurDwg();
            if (dwg == null)
                return m_linetypeList;

            ObjectIdCollection idLTypes = new ObjectIdCollection();

            // Order is ByLayer, ByBlock, Continuous, then the remaining table records in table
            // order; the table loop skips those three ids.
            idLTypes.Add(dwg.ByLayerLinetype);
            idLTypes.Add(dwg.ByBlockLinetype);
            idLTypes.Add(dwg.ContinuousLinetype);

            LinetypeTable lTypeTb = null;
            try
            {
                // The table is read with Open and Close; a non-table object is closed before
                // returning.
                DBObject obj = dwg.LinetypeTableId.Open(OpenMode.ForRead);
                if (null == obj)
                    return m_linetypeList;
                lTypeTb = obj as LinetypeTable;
                if (null == lTypeTb)
                {
                    obj.Close();
                    return m_linetypeList;
                }

                foreach(ObjectId id in lTypeTb)
                {
                    // 过滤重复添加
                    if (id != dwg.ByLayerLinetype && id != dwg.ByBlockLinetype && id != dwg.ContinuousLinetype)
                        idLTypes.Add(id);
                }

            }
            catch { }
            finally
            {
                lTypeTb?.Close();
            }

            // Ids whose info is null are skipped. An exception stops the loop but keeps the
            // entries already added.
            try
            {
                ObjectId id;
                for (int i = 0; i < idLTypes.Count; i++)
                {
                    id = idLTypes[i];
                    LineTypeInfo info = GetLineTypeInfoFromId(id);
                    if (info != null)
                    {
                        m_linetypeList.Add(info);
                    }
                }
            }
            catch
            {

            }
            return m_linetypeList;
        }

        // 生成图片
        private IntPtr GetBitmapForLineType(ObjectId linetypeId)
        {
            // A null or invalid id gives zero. Any other handle must later be freed with
            // ReleaseBitmap.
            if (linetypeId.IsNull || !linetypeId.IsValid)
                return IntPtr.Zero;

            return ZwSoft.ZwCAD.ApplicationServices.Utilities.DrawLTypeBitmap(linetypeId);
        }

        /// <summary>
        /// 从线型Id获取线型信息
        /// </summary>
        /// <param name="ltypeId"></param>
        /// <returns></returns>
        public LineTypeInfo GetLineTypeInfoFromId(ObjectId ltypeId)
        {
            // Null results come from a null or invalid id, a non-linetype object, or any
            // exception.
            LineTypeInfo info = null;

            if (ltypeId.IsNull || !ltypeId.IsValid)
                return info;

            LinetypeTableRecord linetype = null;
            try
            {
                DBObject obj = ltypeId.Open(OpenMode.ForRead);
                if (obj == null)
                    return null;
                linetype = obj as LinetypeTableRecord;
                if (linetype == null)
                {
                    obj.Close();
                    return null;
                }

                info = new LineTypeInfo();  
                info.LtypeName = Utils.GetLinetypeDisplayNameForRibbon(linetype);
                info.ObjId = ltypeId;
                // No bitmap is drawn here; the ByLayer preview is drawn on demand in
                // GetDisplayLineType.
                info.hBitmap = IntPtr.Zero;
            }

            catch
            {
            }
            finally
            {
                linetype?.Close();
            }

            return info;
        }

        /// <summary>
        /// 获得随图层显示的线型
        /// </summary>
        /// <returns></returns>
        public IntPtr GetByLayerLineTypeBitmap()
        {
            return GetBitmapForLineType(m_byLayerLineType);
        }

        /// <summary>
        /// 获取选中对象的线型
        /// </summary>
        /// <returns></returns>
        public ObjectId GetLineTypeIdOfSelectedObjects()
        {
            // Returns Null only when a selection object exists and holds no items.
            ObjectId linetypeId = ObjectId.Null;
            if (ZwDocNet.ImpliedSelection != null && ZwDocNet.ImpliedSelection.Count <= 0)
                return linetypeId;

            Database dwg = ZwDocNet.CurDwg();
            if (dwg == null)
                return linetypeId;

            ObjectId sameLineTypeId = ObjectId.Null;
            ObjectId sameLayerId = ObjectId.Null;
            ObjectId byLayerSourceLayerId = ObjectId.Null;

            sameLayerId = ZwDocNet.ImpliedSelUniformInfos.getSameLayerId();
            sameLineTypeId = ZwDocNet.ImpliedSelUniformInfos.getSameLineTypeId();

            // The ByLayer linetype comes from the selection's common layer if there is one,
            // otherwise from the current layer.
            if (sameLayerId != ObjectId.Null)
            {
                m_byLayerLineType = GetLineTypeOfLayer(sameLayerId);
            }
            else
            {
                m_byLayerLineType = GetLineTypeOfLayer(dwg.Clayer);
            }

            if (sameLineTypeId != ObjectId.Null && sameLineTypeId == dwg.ByLayerLinetype)
            {
                byLayerSourceLayerId = sameLayerId;
            }

            // Whatever the selection reports as its shared linetype is returned, Null included.
            linetypeId = sameLineTypeId;

            if (byLayerSourceLayerId != ObjectId.Null)
            {
                m_byLayerLineType = GetLineTypeOfLayer(byLayerSourceLayerId);
            }

            return linetypeId;
        }

        // 获取图层上的线型Id
        private ObjectId GetLineTypeOfLayer(ObjectId layerId)
        {
            // Returns Null for an invalid id, no drawing, a non-layer object, or any exception.
            ObjectId ltypeId = ObjectId.Null;
            if (layerId.IsNull || !layerId.IsValid)
                return ltypeId;
            if (ZwDocNet.CurDwg() == null)
                return ltypeId;

            LayerTableRecord ltr = null;
            try
            {

                DBObject obj = layerId.Open(OpenMode.ForRead);
                if (obj == null)
                    return ltypeId;
                ltr = obj as LayerTableRecord;
                if (ltr == null)
                {
                    obj.Close();
                    return ObjectId.Null;
                }

                ltypeId = ltr.LinetypeObjectId;
            }
            catch
            {
            }
            finally
            {
                ltr?.Close();
            }

            return ltypeId;
        }

        // 设置线型
        public void SetLineTypeOfSelectedObjects(LineTypeInfo info)
        {
            if (ZwDocNet.CurDwg() == null)
                return;

            ObjectId linetypeId = ObjectId.Null;

            // The type test rejects a null ObjId or any value that is not an ObjectId.
            if (info == null || !(info.ObjId is ObjectId))
                return;

            linetypeId = (ObjectId)(info.ObjId);
            if (linetypeId == ObjectId.Null || !linetypeId.IsValid)
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return;

            using (doc.LockDocument())
            {
                using (Transaction ts = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // Follows the same steps as SetColor: locked objects are dropped, then
                        // each remaining entity is updated, or Celtype is set when nothing is
                        // selected.
                        if (ZwDocNet.IsObjectSelected())
                        {
                            int removeLockCount = 0;
                            int removeLayerLockCount = 0;
                            ZwDocNet.RemoveLockedObjects(ts, ref removeLockCount);
                            ZwDocNet.RemoveObjectsOnLockedLayer(ts, ref removeLayerLockCount);
                            ZwDocNet.ExcludeObjectMessageBox(removeLockCount, removeLayerLockCount);
                            foreach (ObjectId id in ZwDocNet.ImpliedSelection.GetObjectIds())
                            {
                                if (Utils.IsObjectsNotInLongTrans(id))
                                {
                                    Entity ent = ts.GetObject(id, OpenMode.ForWrite) as Entity;
                                    if (null != ent)
                                    {
                                        ent.LinetypeId = linetypeId;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!Utils.IsSelectObjectsInPickFirst())
                            {
                                doc.Database.Celtype = linetypeId;
                            }
                        }
                        ts.Commit();

                        Utils.SynchZcadDisplay();
                    }
                    catch
                    {
                        // An exception discards all linetype changes made in this transaction.
                        ts.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// 获得需要显示的线型
        /// </summary>
        public LineTypeInfo GetDisplayLineType()
        {
            LineTypeInfo info = null;
            if (ZwDocNet.CurDwg() == null)
                return info;

            ObjectId ltypeId = ObjectId.Null;
            // Either branch refreshes m_byLayerLineType before the lookup, so the ByLayer bitmap
            // drawn below matches the current layer.
            if (ZwDocNet.IsObjectSelected())
            {
                ltypeId = GetLineTypeIdOfSelectedObjects();
            }
            else
            {
                ltypeId = Application.DocumentManager.MdiActiveDocument.Database.Celtype;
                m_byLayerLineType = GetLineTypeOfLayer(Application.DocumentManager.MdiActiveDocument.Database.Clayer);
            }

            if (ltypeId != ObjectId.Null)
            {
                // 遍历当前缓存的线型库
                if (m_linetypeList != null && m_linetypeList.Count > 0)
                {
                    foreach (LineTypeInfo item in m_linetypeList)
                    {
                        if (item.ObjId is ObjectId && (ObjectId)(item.ObjId) == ltypeId)
                        {
                            info = item;
                            break;
                        }
                    }
                }
                else
                {
                    info = GetLineTypeInfoFromId(ltypeId);
                }
            }

            // 如果是随图层，需要动态获取图片
            if (info != null && info.ObjId is ObjectId && (ObjectId)(info.ObjId) == ZwDocNet.CurDwg().ByLayerLinetype)
            {
                ReleaseBitmap(info);
                info.hBitmap = GetByLayerLineTypeBitmap();
            }

            return info;
        }
    }
}
