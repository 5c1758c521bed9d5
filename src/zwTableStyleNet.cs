/*
 * Reads and sets table styles for the active drawing. GetAllTableStyle builds an ObjectId-to-name
 * map from the table style dictionary. The GetCurTableStyleName overloads find in such a map the
 * name of the preselected objects' style, or of the database's current table style when nothing is
 * selected. SetCurTableStyleId turns a name back into an id under a document write lock and a
 * transaction. With a selection it hands off to SetTableStyleIdofSelectObject, which prunes locked
 * objects and restyles the remaining tables; otherwise it makes the style current in the drawing.
 */
using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Windows;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;

namespace GarreBex
{
    public class zwTableStyleNet
    {
        public string Name;
        public string reName;
        public string CurName;

        public zwTableStyleNet()
        {
        }
        /// <summary>
        /// Returns a map keyed by boxed ObjectId, with style names as values. It is never null: it
        /// is empty when no drawing is open or the dictionary can't be opened, and only partly
        /// filled if reading throws midway.
        /// </summary>
        public Dictionary<object,string> GetAllTableStyle()
        {
            //读取所有表格样式
            Dictionary<object,string> Ids = new Dictionary<object,string>();
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return Ids;
            }
            //获取表格样式字典
            DBDictionary tableStyleDict = null;
            try
            {
                // Opened outside a transaction, so it needs an explicit Close, done in finally
                // once the cast to DBDictionary has succeeded.
                DBObject dbObj = db.TableStyleDictionaryId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return Ids;
                }
                tableStyleDict = dbObj as DBDictionary;
                if (null == tableStyleDict)
                {
                    // Closed here because the finally block only knows about tableStyleDict.
                    dbObj.Close();
                    return Ids;
                }
                //获得对象列表id
                foreach (DBDictionaryEntry entry in tableStyleDict)
                {
                    DictionaryEntry dic = entry;
                    string name = dic.Key.ToString();
                    // Values that aren't an ObjectId are skipped; the name is read first but only
                    // stored together with an id.
                    if (dic.Value is ObjectId)
                    {
                        ObjectId objId = (ObjectId)(dic.Value);
                        //保存名称到列表中
                        Ids.Add(objId, name);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if(null != tableStyleDict)
                {
                    tableStyleDict.Close();
                }
            }
            return Ids;
        }
        /// <summary>
        /// True unless some selected object opens as a non-Table, so no drawing or an empty
        /// m_Selection also gives true. Objects that fail to open are skipped. Example: a table
        /// plus a circle yields false at the circle and stops the loop.
        /// </summary>
        public bool IsAllTableStyle()
        {
            bool bAllTables = true;
            if (null == ZwDocNet.CurDwg())
            {
                return bAllTables;
            }
            //如果没有选择集，返回
            if (null == ZwDocNet.m_Selection || ZwDocNet.m_Selection.Count <= 0)
            {
                return bAllTables;
            }
            //获得选择实体Id集合
            foreach (ObjectId objId in ZwDocNet.m_Selection.GetObjectIds())
            {
                DBObject dbObj = null;
                try
                {
                    //以读的方式打开dbObject
                    dbObj = objId.Open( OpenMode.ForRead);
                    if (null == dbObj)
                    {
                        continue;
                    }
                    //如果选择对象存在不是表格的对象，返回false
                    if (!(dbObj is Table))
                    {
                        bAllTables = false;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }
                finally
                {
                    // Also runs on break and continue, so each object opened in the loop is
                    // closed.
                    if (null != dbObj)
                    {
                        dbObj.Close();
                    }
                }
            }
            return bAllTables;
        }
        /// <summary>
        /// ObjectId.Null when no drawing is open or the preselection is empty; otherwise the id
        /// reported by ImpliedSelUniformInfos.getSameTableStyleId.
        /// </summary>
        public ObjectId GetTableStyleIdofSelectObject()
        {
            ObjectId tableStyleId = ObjectId.Null;
            if (null == ZwDocNet.CurDwg())
            {
                return tableStyleId;
            }
            if (ZwDocNet.ImpliedSelection == null || ZwDocNet.ImpliedSelection.Count <= 0)
            {
                return tableStyleId;
            }
            tableStyleId = ZwDocNet.ImpliedSelUniformInfos.getSameTableStyleId();
            return tableStyleId;
        }

        /// <summary>
        /// Builds a fresh style map on every call via GetAllTableStyle. Gives null for no drawing,
        /// a Null style id, no matching key, or any exception.
        /// </summary>
        public string GetCurTableStyleName()       //获取当前表格样式名称
        {
           Database wdb = ZwDocNet.CurDwg();
            if (null == wdb)
            {
                return null;
            }
            ObjectId curtablestyle = ObjectId.Null;
            string strCurStyleName = null;                                              //欲获取的当前表格样式名称
            try
            {
                // With a selection the name follows the selected objects' style rather than the
                // drawing's current table style.
                if (ZwDocNet.IsObjectSelected())            //若当前已选中对象
                {
                    curtablestyle = GetTableStyleIdofSelectObject();
                }
                else                                                     //若无对象被选中
                {
                    curtablestyle = wdb.Tablestyle;                                    //获取当前表格样式ID   
                }


                if (curtablestyle != ObjectId.Null)
                {
                    //按ID获取名称
                    Dictionary<object,string> allStyles = GetAllTableStyle();
                    if (null == allStyles)
                    {
                        return null;
                    }
                    // The first key that is an ObjectId equal to the style id wins.
                    foreach (KeyValuePair<object,string> kl in allStyles)
                    {
                        if (kl.Key is ObjectId && (ObjectId)kl.Key == curtablestyle)
                        {
                            strCurStyleName = kl.Value;
                            break;
                        }
                    }
                }
                else
                {
                    strCurStyleName = null;
                }
            }
            catch { }
            return strCurStyleName;
        }
        
        /// <summary>
        /// Same as the overload above, but it searches the caller's map, so one GetAllTableStyle
        /// result can serve repeated lookups; a null map gives null.
        /// </summary>
        public string GetCurTableStyleName(Dictionary<object,string> tableStyle)       //获取当前表格样式名称
        {
           Database wdb = ZwDocNet.CurDwg();
            if (null == wdb)
            {
                return null;
            }
            ObjectId curtablestyle = ObjectId.Null;
            string strCurStyleName = null;                                              //欲获取的当前表格样式名称
            try
            {
                if (ZwDocNet.IsObjectSelected())            //若当前已选中对象
                {
                    curtablestyle = GetTableStyleIdofSelectObject();
                }
                else                                                     //若无对象被选中
                {
                    curtablestyle = wdb.Tablestyle;                                    //获取当前表格样式ID   
                }


                if (curtablestyle != ObjectId.Null)
                {
                    //按ID获取名称
                    if (null == tableStyle)
                    {
                        return null;
                    }
                    foreach (KeyValuePair<object,string> kl in tableStyle)
                    {
                        if (kl.Key is ObjectId && (ObjectId)kl.Key == curtablestyle)
                        {
                            strCurStyleName = kl.Value;
                            break;
                        }
                    }
                }
                else
                {
                    strCurStyleName = null;
                }
            }
            catch { }
            return strCurStyleName;
        }

        /// <summary>
        /// Does nothing unless a name is given, a drawing is open, m_Selection is non-empty and
        /// IsAllTableStyle finds no non-table object. It reads m_Selection directly, so that set
        /// must already hold the objects to restyle.
        /// </summary>
        public void SetTableStyleIdofSelectObject(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return ;
            }
            if (null == ZwDocNet.CurDwg())
            {
                return ;
            }
            if (ZwDocNet.m_Selection.Count > 0 && IsAllTableStyle())
            {
                Database db = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        //获取表格样式ID
                        ObjectId tableStyleId = (trans.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead) as DBDictionary).GetAt(name);
                        // Locked objects are pruned only after the style id proves non-null and
                        // valid.
                        if (!tableStyleId.IsNull && tableStyleId.IsValid)
                        {
                            //从选择集中去除锁定对象和锁定图层上的对象
                            int lockedNum = 0;
                            int layerLockedNum = 0;
                            // Both counts start at zero, are filled by reference, and are then
                            // handed to ExcludeObjectMessageBox to report how many objects were
                            // left out.
                            ZwDocNet.RemoveLockedObjects(trans, ref lockedNum);
                            ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref layerLockedNum);
                            ZwDocNet.ExcludeObjectMessageBox(lockedNum, layerLockedNum);
                            // Walks the selection after pruning, so locked objects and objects on
                            // locked layers are not opened for write.
                            foreach (ObjectId objId in ZwDocNet.m_Selection.GetObjectIds())
                            {
                                //对象不在长事务中
                                if (ZwSoft.ZwCAD.Internal.Utils.IsObjectsNotInLongTrans(objId))
                                {
                                    //以写得方式打开并设置表格样式
                                    (trans.GetObject(objId, OpenMode.ForWrite) as Table).TableStyle = tableStyleId;
                                }
                            }
                        }
                        // All writes share this transaction, so an exception on any table aborts
                        // the whole batch and no table keeps a new style.
                        trans.Commit();
                        ZwSoft.ZwCAD.Internal.Utils.SynchZcadDisplay();
                    }
                    catch
                    {
                        // Reached if a cast to Table yields null or any call above throws; nothing
                        // is committed.
                        trans.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// 设置当前表格样式，以ComboBox中选定的名称为依据
        /// </summary>
        public void SetCurTableStyleId(string name)            //设置当前的表格样式
        {
            // Empty names and a missing drawing end the call before the document is locked.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (null == ZwDocNet.CurDwg())
            {
                return;
            }
            //获得当前文档文件
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Passed to LockDocument as both the local and global command names.
            string strCmdName = "TABLESTYLE CONTROL";
            string strGlobalCmdName = "TABLESTYLE CONTROL";
            //锁定文档
            using (doc.LockDocument(DocumentLockMode.Write, strCmdName, strGlobalCmdName, true))
            {
                //锁定后开启事务
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    // This transaction comes from the document's transaction manager and stays
                    // open while SetTableStyleIdofSelectObject starts its own from the database's
                    // manager.
                    try
                    {
                        //获取选择集，如果有选择集，则给选集中的表格设置样式
                        if (ZwDocNet.IsObjectSelected())
                        {
                            // With a selection only the selected tables change; db.Tablestyle
                            // stays as it was.
                            SetTableStyleIdofSelectObject(name);
                        }
                        else if(!ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst())//给数据库设置表格样式
                        {
                            //获取表格样式ID
                            ObjectId id = (trans.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead) as DBDictionary).GetAt(name);
                            // Only a non-null, valid id becomes the current table style; a lookup
                            // that throws lands in the catch, which aborts.
                            if (!id.IsNull && id.IsValid)
                            {
                                //设置当前表格样式
                                db.Tablestyle = id;
                            }
                        }
                        // Commits even if nothing changed; the display is synchronized only after
                        // a successful commit.
                        trans.Commit();
                        ZwSoft.ZwCAD.Internal.Utils.SynchZcadDisplay();
                    }
                    catch
                    {
                        trans.Abort();
                    }
                }
            }
        }
        /// <summary>
        /// Shares the message center held in ZwWpfHelp.m_MsgCenter, read when the instance is
        /// constructed.
        /// </summary>
        private CWpfMessageCenter m_MsgCenter = ZwWpfHelp.m_MsgCenter;
    }
}
