/*
 * Applies the multileader style chosen by name to the multileaders in the hub's current selection,
 * all in one transaction. It works only when a name is given, ZwDocNet.CurDwg() is not null, the
 * selection is not empty and IsAllMLeaderStyle returns true. The name is looked up in the
 * drawing's multileader style dictionary. The selection then goes through the hub's two removals,
 * and their counts go to ExcludeObjectMessageBox. Each remaining id that
 * Utils.IsObjectsNotInLongTrans accepts is opened for write and given the style, and any exception
 * inside the transaction aborts it.
 */
using ZwSoft.ZwCAD.DatabaseServices;

namespace GarreBex
{
    public partial class ZwMleaderStyleNet
    {
        /// <summary>
        /// 给选择集中的MLeader设置样式，以ComboBox中选定的名称为依据
        /// </summary>
        public void SetMLeaderStyleIdofSelectObject(string name)
        {
            if (string.IsNullOrEmpty(name) || null == ZwDocNet.CurDwg())
            {
                return;
            }
            if (ZwDocNet.m_Selection.Count > 0 && IsAllMLeaderStyle())
            {
                Database db = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        //获取mleader样式ID
                        ObjectId styleId = (trans.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead) as DBDictionary).GetAt(name);
                        if (!styleId.IsNull && styleId.IsValid)
                        {
                            //从选择集中去除锁定对象和锁定图层上的对象
                            int lockedNum = 0;
                            int layerLockedNum = 0;
                            ZwDocNet.RemoveLockedObjects(trans, ref lockedNum);
                            ZwDocNet.RemoveObjectsOnLockedLayer(trans, ref layerLockedNum);
                            ZwDocNet.ExcludeObjectMessageBox(lockedNum, layerLockedNum);
                            foreach (ObjectId objId in ZwDocNet.m_Selection.GetObjectIds())
                            {
                                // An id that is not an MLeader makes the as-cast null, and the
                                // exception that follows is caught below and aborts the whole
                                // transaction, including styles already set.
                                if (ZwSoft.ZwCAD.Internal.Utils.IsObjectsNotInLongTrans(objId))
                                {
                                    (trans.GetObject(objId, OpenMode.ForWrite) as MLeader).MLeaderStyle = styleId;
                                }
                            }
                        }
                        // The commit also runs when the style id was null or invalid, and then
                        // nothing has been changed.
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
    }
}
