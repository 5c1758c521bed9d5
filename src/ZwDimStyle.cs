/*
 * Lists the drawing's dimension styles, works out which style a dimension style control should
 * show, and applies a chosen style either to the selected dimension-like entities or as the
 * drawing's current style. Reading uses ObjectId.Open with explicit Close calls. Writing runs in a
 * locked document inside one transaction that is either committed or aborted. GetDisplayDimStyle
 * and SetDimStyle both branch on whether objects are selected: with a selection they work on the
 * implied selection, otherwise on the database's current dimension style. ObjectIsNotDimSelected
 * is state kept between calls and is refreshed whenever the display style is computed.
 */
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwRibbonBase;

namespace GarreBex
{
    public class ZwDimStyleNet
    {

        /// <summary>
        /// 记录当前的字体信息。
        /// </summary>
        public DimStyleInfo DisplayTextStyle
        {
            get;set;
        }

        /// <summary>
        /// 记录当前是否需要设置标注样式信息。
        /// </summary>
        public bool NeedSetValue
        {
            get; set;
        }

        /// <summary>
        /// 判断当前的对象选择是否是标注对象。
        /// </summary>
        public bool ObjectIsNotDimSelected
        {
            // Set from the selection helper's flag in GetDimStyleIdOfSelectedObjects and reset to
            // false at the start of each GetDisplayDimStyle call, so it is true only after a
            // selection has been examined.
            set;get;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        public ZwDimStyleNet()
        {
            NeedSetValue = true;
        }

        /// <summary>
        /// 获取所有的标注样式。
        /// </summary>
        /// <returns></returns>
        public List<DimStyleInfo> GetAllDimStylesFromDb()
        {
            // Without an open drawing an empty list is returned; every path returns a non-null
            // list, so callers can iterate the result directly.
            ZwSoft.ZwCAD.DatabaseServices.Database curDb = ZwDocNet.CurDwg();
            if (curDb == null)
            {
                return new List<DimStyleInfo>();
            }

            List<DimStyleInfo> listdata = new List<DimStyleInfo>();

            DimStyleTable dimstyleTab = null;
            try
            {
                // The table is opened directly rather than through a transaction, so it must be
                // closed on every exit. The finally block closes it once the cast has succeeded,
                // and the branch below closes it when the cast fails.
                DBObject dbObj = curDb.DimStyleTableId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return listdata;
                }

                dimstyleTab = dbObj as DimStyleTable;
                if (null == dimstyleTab)
                {
                    dbObj.Close();
                    return listdata;
                }

                // Each record is opened and closed inside GetDimStyleInfoFromId while the table
                // stays open for reading. Records that are invalid, dependent or not dimension
                // style records yield null and are left out.
                foreach (ObjectId dsRec in dimstyleTab)
                {
                    DimStyleInfo dsInfo = GetDimStyleInfoFromId(dsRec);
                    if (dsInfo != null)
                    {
                        listdata.Add(dsInfo);
                    }
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (null != dimstyleTab)
                {
                    dimstyleTab.Close();
                }
            }

            // After a swallowed exception this is the partial list gathered before the failure,
            // possibly empty.
            return listdata;
        }

        /// <summary>
        /// 获取标注样式信息通过objectId。
        /// </summary>
        /// <param name="dimstyleRecId">DimStyleTableRecord的ObjectId。</param>
        /// <returns>返回一个DimStyleInfo实例。</returns>
        private DimStyleInfo GetDimStyleInfoFromId(ObjectId dimstyleRecId)
        {
            // Null is the result for a null or invalid id, an object that is not a dimension style
            // record, a dependent record or a failure while opening, so callers must check for
            // null.
            DimStyleInfo dsInfo = null;
            if (dimstyleRecId.IsNull ||
                (!dimstyleRecId.IsValid))
            {
                return dsInfo;
            }

            DimStyleTableRecord dsRec = null;
            try
            {
                DBObject dbObj = dimstyleRecId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return dsInfo;
                }

                dsRec = dbObj as DimStyleTableRecord;
                if (null == dsRec)
                {
                    dbObj.Close();
                    return dsInfo;
                }

                // Dependent records are closed and skipped, and dsRec is cleared first so the
                // finally block does not close the record a second time.
                if (dsRec.IsDependent)
                {
                    dbObj.Close();
                    dsRec = null;
                    return dsInfo;
                }

                // Only the name and the id are copied; the record is closed in finally, and later
                // work reopens the style through the stored ObjectId.
                dsInfo = new DimStyleInfo();

                dsInfo.sName = dsRec.Name;
                dsInfo.ObjectId = dimstyleRecId;
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (null != dsRec)
                {
                    dsRec.Close();
                }
            }
            return dsInfo;
        }

        /// <summary>
        /// 得到实体的标注样式。
        /// </summary>
        /// <param name="ent">实体。</param>
        /// <returns>返回标注样式的ObjectId。</returns>
        private ObjectId GetDimStyleIdOfEntity(Entity ent)
        {
            // Only Dimension, Leader and FeatureControlFrame entities carry a dimension style
            // here; any other entity, a null entity or a missing drawing gives ObjectId.Null.
            if (ent == null)
            {
                return ObjectId.Null;
            }

            ZwSoft.ZwCAD.DatabaseServices.Database curDb = ZwDocNet.CurDwg();
            if (null == curDb)
            {
                return ObjectId.Null;
            }

            ObjectId returnId = ObjectId.Null;
            if ((ent as Dimension != null)
                || (ent as Leader != null)
                || (ent as FeatureControlFrame != null))
            {
                ObjectId dimStyleId = ObjectId.Null;
                if (ent as Dimension != null)
                {
                    Dimension dim = ent as Dimension;
                    if (dim != null)
                    {
                        dimStyleId = dim.DimensionStyle;
                    }
                }
                else if (ent as Leader != null)
                {
                    Leader leader = ent as Leader;
                    if (leader != null)
                    {
                        dimStyleId = leader.DimensionStyle;
                    }
                }
                else if (ent as FeatureControlFrame != null)
                {
                    FeatureControlFrame fcf = ent as FeatureControlFrame;
                    if (fcf != null)
                    {
                        dimStyleId = fcf.DimensionStyle;
                    }
                }

                // The entity's style id is passed through GetDimensionStyleParentId, so a child
                // style is reported as its parent style.
                returnId = curDb.GetDimensionStyleParentId(dimStyleId);
            }
                
            return returnId;
        }

        /// <summary>
        /// 得到选择集标注样式ID。
        /// </summary>
        /// <returns>标注样式的ID。</returns>
        public ObjectId GetDimStyleIdOfSelectedObjects()
        {
            ObjectId dimStyleId = ObjectId.Null;
            if (ZwDocNet.CurDwg() == null)
            {
                return dimStyleId;
            }

            // Only a non-null but empty implied selection stops here; a null selection falls
            // through to the uniform-info helper.
            if (ZwDocNet.ImpliedSelection != null && ZwDocNet.ImpliedSelection.Count <= 0)
            {
                return dimStyleId;
            }

            bool notDimSelected = false;
            // The helper yields the style id for the selection and sets the ref flag, which is
            // copied into ObjectIsNotDimSelected so callers can read it after this method returns.
            dimStyleId = ZwDocNet.ImpliedSelUniformInfos.getSameDimStyleId(ref notDimSelected);
            ObjectIsNotDimSelected = notDimSelected;

            return dimStyleId;
        }

        /// <summary>
        /// 得到当前显示的标注样式信息。
        /// </summary>
        /// <returns>返回标注样式实例。</returns>
        public DimStyleInfo GetDisplayDimStyle()
        {
            // With no drawing an empty DimStyleInfo is returned rather than null.
            // GetDimStyleInfoFromId below can still return null, for example for a dependent
            // style.
            DimStyleInfo dsInfo = new DimStyleInfo();
            if (ZwDocNet.CurDwg() == null)
            {
                return dsInfo;
            }

            ObjectId dimStyleId = ObjectId.Null;
            // Cleared first so a true left over from an earlier selection does not survive when
            // nothing is selected now.
            ObjectIsNotDimSelected = false;
            if (ZwDocNet.IsObjectSelected())
            {
                dimStyleId = GetDimStyleIdOfSelectedObjects();
            }
            else
            {
                dimStyleId = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.Dimstyle;
            }

            // A null id, for example from the selection helper, keeps the empty DimStyleInfo
            // created above.
            if (dimStyleId != ObjectId.Null)
            {
                dsInfo = GetDimStyleInfoFromId(dimStyleId);
            }
            return dsInfo;
        }


        /// <summary>
        /// 设置实体的标注样式。
        /// </summary>
        /// <param name="tr">事务对象。</param>
        /// <param name="ent">实体。</param>
        /// <param name="dsTR">一个标注样式表记录。</param>
        private void SetDimStyleOfEntity(ZwSoft.ZwCAD.DatabaseServices.Transaction tr,
            Entity ent,
            DimStyleTableRecord dsTR)
        {
            // The entity must already be open for write in tr; entities of other types are left
            // untouched.
            if (ent == null)
            {
                return;
            }

            ZwSoft.ZwCAD.DatabaseServices.Database curDb = ZwDocNet.CurDwg();
            if (null == curDb)
            {
                return;
            }

            if ((ent as Dimension != null)
                || (ent as Leader != null)
                || (ent as FeatureControlFrame != null))
            {
                ObjectId dimStyleId = ObjectId.Null;
                if (ent as Dimension != null)
                {
                    Dimension dim = ent as Dimension;
                    if (dim != null)
                    {
                        // GetDimensionStyleChildId picks the style variant for this entity's
                        // runtime class under the chosen style; when it gives ObjectId.Null the
                        // entity keeps its old style.
                        dimStyleId = curDb.GetDimensionStyleChildId(dim.GetRXClass(), dsTR.ObjectId);
                    }
                    if (dimStyleId != ObjectId.Null)
                    {
                        dim.DimensionStyle = dimStyleId;
                        // The record is read through the same transaction and assigned to
                        // DimstyleData, so the entity takes the record's variable values along
                        // with the new id.
                        DimStyleTableRecord tempDSRec = tr.GetObject(dimStyleId,
                            OpenMode.ForRead) as DimStyleTableRecord;
                        dim.DimstyleData = tempDSRec;
                        // Only dimensions get this update call; leaders and feature control frames
                        // below receive just the id and the data.
                        ZwSoft.ZwCAD.ApplicationServices.Utilities.UpdateDimension(dim.ObjectId);
                    }
                }
                else if (ent as Leader != null)
                {
                    Leader leader = ent as Leader;
                    if (leader != null)
                    {
                        dimStyleId = curDb.GetDimensionStyleChildId(leader.GetRXClass(), dsTR.ObjectId);
                    }
                    if (dimStyleId != ObjectId.Null)
                    {
                        leader.DimensionStyle = dimStyleId;
                        DimStyleTableRecord tempDSRec = tr.GetObject(dimStyleId,
                            OpenMode.ForRead) as DimStyleTableRecord;
                        leader.DimstyleData = tempDSRec;
                    }
                }
                else if (ent as FeatureControlFrame != null)
                {
                    FeatureControlFrame fcf = ent as FeatureControlFrame;
                    if (fcf != null)
                    {
                        dimStyleId = curDb.GetDimensionStyleChildId(fcf.GetRXClass(), dsTR.ObjectId);
                    }
                    if (dimStyleId != ObjectId.Null)
                    {
                        fcf.DimensionStyle = dimStyleId;
                        DimStyleTableRecord tempDSRec = tr.GetObject(dimStyleId,
                            OpenMode.ForRead) as DimStyleTableRecord;
                        fcf.DimstyleData = tempDSRec;
                    }
                }
            }
        }

        /// <summary>
        /// 设置选择集的标注样式。
        /// </summary>
        /// <param name="tr">事务对象。</param>
        /// <param name="dsRec">一个标注样式表记录。</param>
        private void SetDimStyleOfSelectedObjects(ZwSoft.ZwCAD.DatabaseServices.Transaction tr, DimStyleTableRecord dsRec)
        {
            // Expects tr to be the caller's open transaction under a write-locked document; any
            // exception is rethrown so SetDimStyle can abort the whole transaction.
            try
            {
                //得到锁定对象和锁定图层的数量，并给出提示。
                int numOfLockedObj = 0;
                int numOfObjectOnLockedLayer = 0;
                // These calls run before the ids are read below, so whatever they change in the
                // implied selection is reflected in idArr; their counts feed one message box about
                // excluded objects.
                ZwDocNet.RemoveLockedObjects(tr, ref numOfLockedObj);
                ZwDocNet.RemoveObjectsOnLockedLayer(tr, ref numOfObjectOnLockedLayer);
                ZwDocNet.ExcludeObjectMessageBox(numOfLockedObj, numOfObjectOnLockedLayer);

                ObjectId[] idArr = ZwDocNet.ImpliedSelection.GetObjectIds();
                foreach (ObjectId id in idArr)
                {
                    // Objects taking part in a long transaction are skipped and keep their style.
                    if (ZwSoft.ZwCAD.Internal.Utils.IsObjectsNotInLongTrans(id) == false)
                    {
                        continue;
                    }

                    // Opening for write is needed because SetDimStyleOfEntity changes the entity;
                    // ids that are not entities are skipped.
                    Entity tempEnt = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (null == tempEnt)
                    {
                        continue;
                    }

                    SetDimStyleOfEntity(tr, tempEnt, dsRec);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 设置当前或选择集的标注样式。
        /// </summary>
        /// <param name="ds">一个标注样式。</param>
        public void SetDimStyle(object ds)
        {
            // The style arrives as an object and must be a boxed ObjectId; anything else, or no
            // open drawing, returns without change.
            if (ZwDocNet.CurDwg() == null
                || (false == (ds is ObjectId)))
            {
                return;
            }
            
            ObjectId dsId = (ObjectId)ds;
            if (dsId == ObjectId.Null || (dsId.IsValid == false))
            {
                return;
            }

            // A non-null but empty implied selection returns here, so the branch that sets the
            // drawing's current style is not reached in that case.
            if (ZwDocNet.ImpliedSelection != null && ZwDocNet.ImpliedSelection.Count <= 0)
            {
                return;
            }

            ZwSoft.ZwCAD.ApplicationServices.Document curDoc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            ZwSoft.ZwCAD.DatabaseServices.TransactionManager tm = curDoc.TransactionManager;

            string sCmdName = "DIMSTYLE CONTROL";
            string groupName = "DIMSTYLE CONTROL";

            // The write lock is taken with a command name for both name arguments, and the final
            // true asks for a prompt if locking fails.
            using (curDoc.LockDocument(ZwSoft.ZwCAD.ApplicationServices.DocumentLockMode.Write, sCmdName, groupName, true))
            {
                using (ZwSoft.ZwCAD.DatabaseServices.Transaction tr =
                       tm.StartTransaction())
                {
                    try
                    {

                        // The style record is opened in the same transaction that edits the
                        // entities. If the record is missing, the method returns and the
                        // uncommitted transaction is disposed, leaving the drawing unchanged.
                        DimStyleTableRecord dsTabRec = tr.GetObject(dsId, OpenMode.ForRead) as DimStyleTableRecord;
                        if (null == dsTabRec)
                        {
                            return;
                        }

                        if (ZwDocNet.IsObjectSelected())
                        {
                            SetDimStyleOfSelectedObjects(tr, dsTabRec);
                        }
                        else
                        {
                            // Without a selection the current style is replaced only when no
                            // pick-first selection is pending and the id differs. Assigning
                            // DimstyleData as well copies the style's variables into the drawing's
                            // current settings.
                            if (!ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst())
                            {
                                if (curDoc.Database.Dimstyle != dsId)
                                {
                                    curDoc.Database.Dimstyle = dsId;
                                    curDoc.Database.DimstyleData = dsTabRec;
                                }
                            }
                        }
                        // Commit comes before the display sync, so the redraw sees the new styles.
                        // An exception from the steps above lands in the catch, which aborts and
                        // returns silently.
                        tr.Commit();
                        ZwSoft.ZwCAD.Internal.Utils.SynchZcadDisplay();
                        return;
                    }
                    catch
                    {
                        tr.Abort();
                        return;
                    }
                }
            }
        }
    }
}
