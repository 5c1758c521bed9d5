/*
 * Reads and sets multileader styles for the active drawing. GetAllMleaderStyle builds an
 * ObjectId-to-name map from the drawing's MLeader style dictionary. The GetCurMLeaderStyleName
 * overloads look a style id up in such a map, taking the id from the preselected objects when
 * something is selected and from the database's current style otherwise. SetCurMLeaderStyleId goes
 * the other way: under a document write lock and a transaction it turns a name into an id and
 * applies it to the selection or to the drawing. The methods return an empty map, null,
 * ObjectId.Null or make no change when no drawing is open.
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
using System.Windows.Input;

namespace GarreBex
{
    public partial class ZwMleaderStyleNet
    {
        public string Name;
        public string ReName;
        public string CurName;
        public ZwMleaderStyleNet()
        {
        }
        /// <summary>
        /// Returns a map keyed by boxed ObjectId, with the style name as value. It is never null:
        /// it is empty when no drawing is open or the dictionary can't be opened. If reading throws
        /// midway, it keeps the entries read so far. Callers find names by comparing keys with an
        /// ObjectId.
        /// </summary>
        public Dictionary<object, string> GetAllMleaderStyle()
        {
            //读取所有MLeader样式
            Dictionary<object, string> Ids = new Dictionary<object, string>();
            Database db = ZwDocNet.CurDwg();
            if (null == db)
            {
                return Ids;
            }
            //获取MLeader样式字典
            DBDictionary mleaderStyleDic = null;
            try
            {
                // Opened with Open rather than through a transaction, so it must be closed by
                // hand; the finally block does that once the cast succeeds.
                DBObject dbObj = db.MLeaderStyleDictionaryId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return Ids;
                }
                mleaderStyleDic = dbObj as DBDictionary;
                if (null == mleaderStyleDic)
                {
                    // The finally block only closes mleaderStyleDic, so an object that is not a
                    // DBDictionary has to be closed here before returning.
                    dbObj.Close();
                    return Ids;
                }
                //获得对象列表id
                foreach (DBDictionaryEntry entry in mleaderStyleDic)
                {
                    DictionaryEntry dic = entry;
                    // Entries whose value isn't an ObjectId are skipped rather than failing the
                    // cast.
                    if (dic.Value is ObjectId)
                    {
                        ObjectId objId = (ObjectId)(dic.Value);
                        //获得名称并保存到列表中
                        string name = dic.Key.ToString();
                        Ids.Add(objId, name);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (null != mleaderStyleDic)
                {
                    mleaderStyleDic.Close();
                }
            }
            return Ids;
        }
        /// <summary>
        /// Returns true unless a selected object opens as something other than an MLeader, so no
        /// drawing or an empty preselection also yields true. Objects that come back null or throw
        /// on open are skipped and don't make the result false. Example: two MLeaders and a line
        /// give false once the line is reached.
        /// </summary>
        public bool IsAllMLeaderStyle()
        {
            bool bAllMLeaders = true;
            if (null == ZwDocNet.CurDwg())
            {
                return bAllMLeaders;
            }
            //如果没有选择集，返回
            if (null == ZwDocNet.ImpliedSelection || ZwDocNet.ImpliedSelection.Count <= 0)
            {
                return bAllMLeaders;
            }
            //获得选择实体Id集合
            foreach (ObjectId objId in ZwDocNet.m_Selection.GetObjectIds())
            {
                DBObject dbObj = null;
                try
                {
                    //以读的方式打开dbObject
                    dbObj = objId.Open(OpenMode.ForRead);
                    if (null == dbObj)
                    {
                        continue;
                    }
                    //如果选择对象存在不是MLeader的对象，返回false
                    if (!(dbObj is MLeader))
                    {
                        bAllMLeaders = false;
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
                    // Runs on continue and break too, so every object opened in the loop is closed
                    // before the next one is opened or the method returns.
                    if (null != dbObj)
                    {
                        dbObj.Close();
                    }
                }
            }
            return bAllMLeaders;
        }
        /// <summary>
        /// Returns ObjectId.Null when no drawing is open or the preselection is empty; otherwise
        /// passes on whatever ImpliedSelUniformInfos.getSameMLeaderStyleId reports.
        /// </summary>
        public ObjectId GetMLeaderStyleIdofSelobjs()
        {
            ObjectId mleaderStyleId = ObjectId.Null;
            if (null == ZwDocNet.CurDwg())
            {
                return mleaderStyleId;
            }
            if (ZwDocNet.ImpliedSelection == null || ZwDocNet.ImpliedSelection.Count <= 0)
            {
                return mleaderStyleId;
            }
            mleaderStyleId = ZwDocNet.ImpliedSelUniformInfos.getSameMLeaderStyleId();
            return mleaderStyleId;
        }
        /// <summary>
        /// Uses the caller's style map instead of reading the dictionary again, so one
        /// GetAllMleaderStyle result can serve repeated lookups. Returns null when no drawing is
        /// open, the id is ObjectId.Null, the map is null, no key matches, or anything throws.
        /// </summary>
        public string GetCurMLeaderStyleName(Dictionary<object,string> allStyles)       //获取当前MLeader样式名称
        {
            Database wdb = ZwDocNet.CurDwg();
            if (null == wdb)
            {
                return null;
            }
            ObjectId curStyle = ObjectId.Null;
            string strCurStyleName = null;                                              //欲获取的当前MLeader样式名称
            try
            {
                // With objects selected the name follows their style, not the drawing's current
                // one.
                if (ZwDocNet.IsObjectSelected())            //若当前已选中对象
                {
                    curStyle = GetMLeaderStyleIdofSelobjs();
                }
                else                                                     //若无对象被选中
                {
                    curStyle = wdb.MLeaderstyle;                                    //获取当前MLeader样式ID   
                }


                if (curStyle != ObjectId.Null)
                {
                    //按ID获取名称
                    if (null == allStyles)
                    {
                        return null;
                    }
                    // Linear scan because keys are typed as object; each key is type-checked
                    // before the cast and the first match wins.
                    foreach (KeyValuePair<object,string> kl in allStyles)
                    {
                        if (kl.Key is ObjectId && (ObjectId)kl.Key == curStyle)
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
        /// Same lookup as the overload above, but it builds a fresh style map with
        /// GetAllMleaderStyle on every call, opening the style dictionary each time.
        /// </summary>
        public string GetCurMLeaderStyleName()       //获取当前MLeader样式名称
        {
            Database wdb = ZwDocNet.CurDwg();
            if (null == wdb)
            {
                return null;
            }
            ObjectId curStyle = ObjectId.Null;
            string strCurStyleName = null;                                              //欲获取的当前MLeader样式名称
            try
            {
                if (ZwDocNet.IsObjectSelected())            //若当前已选中对象
                {
                    curStyle = GetMLeaderStyleIdofSelobjs();
                }
                else                                                     //若无对象被选中
                {
                    curStyle = wdb.MLeaderstyle;                                    //获取当前MLeader样式ID   
                }


                if (curStyle != ObjectId.Null)
                {
                    //按ID获取名称
                    Dictionary<object, string> allStyles = GetAllMleaderStyle();
                    if (null == allStyles)
                    {
                        return null;
                    }
                    foreach (KeyValuePair<object, string> kl in allStyles)
                    {
                        if (kl.Key is ObjectId && (ObjectId)kl.Key == curStyle)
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
        /// 设置当前MLeader样式，以ComboBox中选定的名称为依据
        /// </summary>
        public void SetCurMLeaderStyleId(string name)            //设置当前的MLeader样式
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
            // Both strings are passed to LockDocument as the local and global command names for
            // the write lock.
            string strCmdName = "MLEADERSTYLE CONTROL";
            string strGlobalCmdName = "MLEADERSTYLE CONTROL";
            //锁定文档
            using (doc.LockDocument(DocumentLockMode.Write, strCmdName, strGlobalCmdName, true))
            {
                //锁定后开启事务
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        //获取选择集，如果有选择集，则给选集中的MLeader设置样式。
                        if (ZwDocNet.IsObjectSelected())
                        {
                            // With a selection only the selected objects get the style; the
                            // drawing's current style stays as it was.
                            SetMLeaderStyleIdofSelectObject(name);
                        }
                        //没有预选对象时才设置数据库的mleader样式
                        else if (!ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst())
                        {
                            //获取mleader样式ID
                            ObjectId id = (trans.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead) as DBDictionary).GetAt(name);
                            // Only a non-null, valid id replaces db.MLeaderstyle. If the lookup
                            // itself throws, the catch aborts the transaction and the current
                            // style is unchanged.
                            if (!id.IsNull && id.IsValid)
                            {
                                //给数据库设置mleader样式
                                db.MLeaderstyle = id;
                            }
                        }
                        // Commits even when neither branch changed anything; the display is
                        // synchronized only after a successful commit.
                        trans.Commit();
                        ZwSoft.ZwCAD.Internal.Utils.SynchZcadDisplay();
                    }
                    catch
                    {
                        // Any exception, including one from the selection branch, rolls back the
                        // changes made through this transaction.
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
