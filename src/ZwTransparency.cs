/*
 * Supplies the entries and values for a transparency control and applies a chosen transparency
 * either to the selected entities or as the drawing's current transparency. A static table of
 * three entries, keyed 0 to 2 for by-layer, by-block and by-value, is rebuilt on construction and
 * copied into defaultList. Reading uses ObjectId.Open with explicit Close calls, while writing
 * runs in one transaction under a document lock. The reading methods report a method and a
 * separate integer value, and they look up the layer's transparency when the entity or the drawing
 * is set to by-layer.
 */
using System.Collections.Generic;
using System.Text;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Colors;
using ZwRibbonBase;
using System.Windows.Media;

namespace GarreBex
{
    public class ZwTransparencyNet
    {
        /// <summary>
        /// 当前的设置值是否需要通过触发AcEditCtrl10.AcColorPalette控件中SetValue消息
        /// 没有实体和图形发生变化时，该项变化为false，显示设置
        /// 有实体的属性发生变化，该项变化为True
        /// </summary>
        public bool NeedSetValue
        {
            get;set;
        }

        public bool isUpdateEnt;
        /// <summary>
        /// Filled by GetDefautUCS with one name and flag for each TransList entry.
        /// </summary>
        public List<UCSInfo> defaultList = new List<UCSInfo>();
        /// <summary>
        /// 构造函数。
        /// </summary>
        public ZwTransparencyNet()
        {
            NeedSetValue = false;
            // Calling GetDefautUCS here rebuilds the shared static TransList, so creating another
            // instance refreshes it for every user of that dictionary.
            GetDefautUCS();
            isUpdateEnt = true;
        }

        
        public void GetDefautUCS()
        {
            // Both lists are cleared before refilling, so repeated calls do not duplicate entries.
            defaultList.Clear();
            LoadVcList();
            foreach (var item in TransList)
            {
                UCSInfo transInfo = new UCSInfo();
                transInfo.szUcsName = item.Value.sName;
                // The flag is the entry's type, 0 to 2, matching the type codes listed on
                // GetDisplayTransparencyInfo.
                transInfo.ucsFlag = item.Value.iType;
                defaultList.Add(transInfo);
            }
        }


        /// <summary>
        /// 保存默认当前视图。
        /// </summary>
        public static Dictionary<int, ViewCoord> TransList = new Dictionary<int, ViewCoord>();
        /// <summary>
        /// Each key equals the flag passed to GetViewCoord; the first string is a resource key for
        /// the display name and the second names a bitmap resource.
        /// </summary>
        public static void LoadVcList()
        {
            TransList.Clear();
            TransList.Add(0, GetViewCoord("ID_RB4303", "ZWRC_TRANSBYLAYER", 0));
            TransList.Add(1, GetViewCoord("ID_RB4304", "ZWRC_TRANSBYBLOCK", 1));
            TransList.Add(2, GetViewCoord("ID_RB4305", "ZWRC_TRANSBYVALUE", 2));
        }

        private static ViewCoord GetViewCoord(string name, string sImage, int flag)
        {
            ViewCoord info = new ViewCoord();
            info.iType = flag;
            info.sName = SupportResourceUtil.GetString(name);
            // The bitmap is requested at 32 by 32 pixels and cast with as, so a result that is not
            // an ImageSource leaves iImage null.
            info.iImage = SupportResourceUtil.GetBitmap(sImage, new System.Drawing.Size(32, 32)) as ImageSource;
            return info;
        }

        /// <summary>
        /// 设置背景透明度。
        /// <param name="info">背景透明度。</param>
        /// </summary>
        public void SetTransparency(Transparency info)
        {
            if (ZwDocNet.CurDwg() == null)
            {
                return;
            }

            ZwSoft.ZwCAD.ApplicationServices.Document cDoc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // The lock and one transaction cover every entity change, so either all selected
            // entities change or, after an exception, none do.
            using (cDoc.LockDocument())
            {
                using (Transaction tr =
                       cDoc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        if (ZwDocNet.IsObjectSelected())
                        {

                            //得到锁定对象和锁定图层的数量，并给出提示。
                            int numOfLockedObj = 0;
                            int numOfObjectOnLockedLayer = 0;
                            // These calls run before the ids are read, and their counts drive one
                            // message box about excluded objects.
                            ZwDocNet.RemoveLockedObjects(tr, ref numOfLockedObj);
                            ZwDocNet.RemoveObjectsOnLockedLayer(tr, ref numOfObjectOnLockedLayer);
                            ZwDocNet.ExcludeObjectMessageBox(numOfLockedObj, numOfObjectOnLockedLayer);

                            System.Collections.Generic.IEnumerable<ObjectId> selIds = ZwDocNet.ImpliedSelection.GetObjectIds();
                            foreach (ObjectId id in selIds)
                            {
                                // Entities in a long transaction are skipped, and ids that are not
                                // entities are skipped after being opened for write.
                                if (ZwSoft.ZwCAD.Internal.Utils.IsObjectsNotInLongTrans(id) == false)
                                {
                                    continue;
                                }

                                Entity tempEnt = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                                if (null == tempEnt)
                                {
                                    continue;
                                }

                                tempEnt.Transparency = info;
                            }
                        }
                        else
                        {
                            // With no selection the value becomes the drawing's current
                            // transparency setting.
                            cDoc.Database.Cetransparency = info;
                        }
                        // Commit precedes the display sync; any exception is caught, the
                        // transaction is aborted and the method returns silently.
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

        /// <summary>
        /// 获取要显示的透明度信息。
        /// <param name="nTransparencyValue">返回的透明度的值。</param>
        /// <returns>返回的透明度类型(-2无效，-1不一致，0图层，1块，2值)。</returns>
        /// </summary>
        public int GetDisplayTransparencyInfo(out int nTransparencyValue)
        {
            // The value starts at -1, and the return is -2 when there is no drawing or the current
            // setting matches none of the three methods.
            nTransparencyValue = -1;
            if (ZwDocNet.CurDwg() == null)
            {
                return -2;
            }
            if (ZwDocNet.IsObjectSelected() == false)
            {
                Transparency dTransparency = ZwDocNet.CurDwg().Cetransparency;
                // By-layer example: with the current layer set to an alpha of 128 the result is
                // kByLayer with value 128; if the layer is not by alpha the value stays 255.
                if (dTransparency.IsByLayer)
                {
                    nTransparencyValue = 255;
                    Transparency dLayerTransparency = GetTransparencyOfLayer(ZwDocNet.CurDwg().Clayer);
                    if (dLayerTransparency.IsByAlpha)
                    {
                        nTransparencyValue = dLayerTransparency.Alpha;
                    }
                    return (int)TransparencyMethod.kByLayer;
                }
                else if (dTransparency.IsByBlock)
                {
                    // By-block reports a fixed value of 0.
                    nTransparencyValue = 0;
                    return (int)TransparencyMethod.kByBlock;
                }
                else if (dTransparency.IsByAlpha)
                {
                    nTransparencyValue = dTransparency.Alpha;
                    return (int)TransparencyMethod.kByAlpha;
                }
                else
                {
                    return -2;
                }
            }
            else
            {
                TransparencyMethod transMethod = TransparencyMethod.kInvalid;
                int transValue = -1;
                // The helper must return exactly two items, the method and the value; any other
                // length yields kInvalid with the value left at -1.
                int[] resultArr = ZwDocNet.ImpliedSelUniformInfos.getSameTransMethodAndValue();
                if (resultArr.Length != 2)
                {
                    return (int)transMethod;
                }

                transMethod = (TransparencyMethod)resultArr[0];
                transValue = resultArr[1];
                
                nTransparencyValue = transValue;
                // kInvalid together with 255 is turned into -1, while kInvalid with any other
                // value is returned as kInvalid itself.
                if ((transMethod == TransparencyMethod.kInvalid)
                    && nTransparencyValue == 255)
                {
                    return -1;
                }
                
                return (int)transMethod;
            }
        }

        /// <summary>
        /// 得到实体对象的透明度类型和值。
        /// <param name="objectId">实体的ID。</param>
        /// <param name="nTransparencyValue">实体透明度的值。</param>
        /// </summary>
        public TransparencyMethod GetObjectTransparency(ObjectId objectId, out int nTransparencyValue)
        {
            // Returns kInvalid with -1 for an invalid id or an object that is not an entity; the
            // opened object is closed on that path as well.
            nTransparencyValue = -1;
            TransparencyMethod transMethod = TransparencyMethod.kInvalid;
            if (objectId.IsValid == false)
            {
                return transMethod;
            }

            ObjectId layerId = ObjectId.Null;
            Transparency transparency = new Transparency();

            Entity entity = null;
            DBObject dbObj = objectId.Open(OpenMode.ForRead);
            if (null != dbObj)
                entity = dbObj as Entity;
            if (null == entity)
            {
                if (null != dbObj)
                    dbObj.Close();
                return transMethod;
            }

            layerId = entity.LayerId;
            transparency = entity.Transparency;
            // Alpha is checked first. A by-layer entity reports kByLayer only when its layer is by
            // alpha; otherwise it stays kInvalid with -1.
            if (transparency.IsByAlpha)
            {
                transMethod = TransparencyMethod.kByAlpha;
                nTransparencyValue = transparency.Alpha;
            }
            else if (transparency.IsByLayer)
            {
                Transparency pLayerTransparency = GetTransparencyOfLayer(layerId);

                if (pLayerTransparency.IsByAlpha)
                {
                    transMethod = TransparencyMethod.kByLayer;
                    nTransparencyValue = pLayerTransparency.Alpha;
                }
            }
            else if (transparency.IsByBlock)
            {
                transMethod = TransparencyMethod.kByBlock;
                nTransparencyValue = 0;
            }

            // The entity was opened outside any transaction, so it is closed here before
            // returning.
            if (null != dbObj)
            {
                dbObj.Close();
            }
            return transMethod;
        }

        /// <summary>
        /// 得到图层的透明度。
        /// <param name="layerId">图层的ID。</param>
        /// </summary>
        public Transparency GetTransparencyOfLayer(ObjectId layerId)
        {
            // A default-constructed Transparency comes back when there is no drawing, the id is
            // invalid or the object is not a layer record.
            Transparency resultTransparency = new Transparency();
            if (ZwDocNet.CurDwg() == null || layerId.IsValid == false)
            {
                return resultTransparency;
            }
            
            LayerTableRecord pLayer = null;
            // Opened for read outside any transaction and closed below whether or not the cast
            // succeeded.
            DBObject dbObj = layerId.Open(OpenMode.ForRead);
            if (null != dbObj)
                pLayer = dbObj as LayerTableRecord;
            if (null != pLayer)
            {
                resultTransparency = pLayer.Transparency;
            }
            if (null != dbObj)
            {
                dbObj.Close();
            }
            return resultTransparency;
        }
    }
}
