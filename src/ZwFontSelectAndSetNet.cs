/*
 * Backs a text-height box and a text-style box in the ZwCAD editor. ZwFontSizeNet reads and writes
 * the TEXTSIZE system variable, and ZwTextStyleSizeManager caches, per database, a height for each
 * text style table entry. ZwTextStyleNet builds a list of FontMetaInfo entries with preview
 * bitmaps from the current drawing's text style table. It picks the entry to display from the
 * implied selection or the current style, and can make a style current together with a TEXTSIZE
 * value. GetDisplayTextStyle only matches against the list when GetAllTextStylesFromDb has filled
 * it; otherwise it opens the style record directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.GraphicsInterface;
using ZwRibbonBase;

namespace GarreBex
{
    #region 高度类

    // 存储设置框中显示的字体大小值
    public class ZwFontSizeNet
    {
        public bool NeedSetValue { get; set; }
        public ZwFontSizeNet()  { NeedSetValue = true; }

        // 设置显示在XE框中的字体大小
        public void SetDisplayTextSize(string textsize)
        {
            // 当前文档
            Document zcaddoc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // 锁定当前文档
            string strCmdName = "TEXTSIZE";
            string strGlobalCmdName = "TEXTSIZE";
            // The write lock is needed because setting TEXTSIZE changes the active document; the
            // using block releases the lock even if the conversion below throws.
            using (DocumentLock docLock = zcaddoc.LockDocument(DocumentLockMode.Write, strCmdName, strGlobalCmdName, true))
            {
                Application.SetSystemVariable("TEXTSIZE", Convert.ToDouble(textsize));
            }
        }

        // 从数据库中读取显示在XE框中的字体大小
        public string GetDisplayTextSize()
        {
            double dblTextsize = Convert.ToDouble(Application.GetSystemVariable("TEXTSIZE"));

            // Keeps at most four decimals and drops trailing zeros, e.g. 2.5 gives "2.5",
            // 3.14159265 gives "3.1416" and 10.0 gives "10".
            string str = string.Format("{0:0.####}", dblTextsize);

            return str;
        }
    
    }
    #endregion

    #region 文字样式类
    // 管理文字样式大小三个函数的类
    public class ZwTextStyleSizeManager
    {
        // 通过数据库管理文字样式的数据结构
        private Dictionary<Database, Dictionary<ObjectId, double>> m_DbStyleSizeDict = new Dictionary<Database, Dictionary<ObjectId, double>>();

        // 从指定的数据库，初始化数据结构
        public void updateFromDb(Database db)
        {
            // 如果数据库无效，则直接返回
            if (null == db) { return; }

            // 数据结构：文字是<Key,Value>
            Dictionary<ObjectId, double> styleSizeDict = new Dictionary<ObjectId, double>();

            // 清空指定的数据库的数据
            m_DbStyleSizeDict[db] = styleSizeDict;

            // 从数据库中获取文字对象
            TextStyleTable txtTbl = null;
            // The database's entry was already replaced with an empty map, so if opening or
            // reading the table fails, that database stays cached with no styles.
            try
            {
                // 获取文字对象
                DBObject dbObj = db.TextStyleTableId.Open(OpenMode.ForRead);

                // 如果获取文字对象失败，则退出
                if (null == dbObj) { return; }

                // 如果文件对象不是 TextStyleTable类型，则退出
                txtTbl = dbObj as TextStyleTable;
                // The finally block only closes txtTbl, so an opened object of another type must
                // be closed here.
                if (null == txtTbl) 
                {
                    dbObj.Close();
                    return; 
                }

                // 遍历符号表
                foreach (ObjectId txtId in txtTbl)
                {
                    // 如果不存在则添加
                    if (!styleSizeDict.ContainsKey(txtId) )
                    {
                        // Each record is opened separately to read its height; a failure there
                        // yields 0.0 for that style rather than aborting the loop.
                        double styletextsize = GetTextStyleTextSize(txtId);
                        styleSizeDict.Add(txtId, styletextsize);
                    }
                }
            }
            catch (System.Exception)
            {
                return;
            }
            finally { if (null != txtTbl) { txtTbl.Close(); } }


        }
        // 从当前图中，初始化数据结构
        public void updateFromCurrentDb()
        {
            // 获取当前图
            Database db = ZwDocNet.CurDwg();

            // 初始化数据结构
            updateFromDb(db);
        }


        // 把文字样式添加到数据结构中
        public void Add(Database db, ObjectId objId, double fontSize)
        {
            // Acts as an upsert: it creates the per-database map on first use and overwrites an
            // existing height instead of throwing on a duplicate key.
            if(Contains(db))
            {
                // 如果已经存在，则更新值
                if( Contains(db, objId) )
                {
                    m_DbStyleSizeDict[db][objId] = fontSize;
                }
                else
                {
                    m_DbStyleSizeDict[db].Add(objId, fontSize);
                }

            }
            else
            {
                Dictionary<ObjectId, double> styleSizeDict = new Dictionary<ObjectId, double>();
                styleSizeDict.Add(objId, fontSize);
               
                m_DbStyleSizeDict.Add(db, styleSizeDict);
            }

        }

        // 从数据结构中删除指定的数据库
        public bool Delete(Database db)
        {
            return m_DbStyleSizeDict.Remove(db);
        }

        // 从数据结构中删除指定的文字样式
        public bool Delete(ObjectId objId)
        {
            // The database is taken from the id itself, so the same id is looked up only in the
            // map of the drawing it belongs to.
            if(objId.IsNull) { return false; }
            return Delete(objId.Database, objId);
        }
       
        // 从数据结构中删除指定数据库中的文字样式
        public bool Delete(Database db, ObjectId objId)
        {
            // 如果数据库无效，则退出
            if (null == db) { return false; }

            // 如果文字样式无效，则退出
            if (objId.IsNull) { return false; }

            if (Contains(db, objId)) 
            {
                return m_DbStyleSizeDict[db].Remove(objId);
            }

            return false; 
        }

        // 判断是否包含指定的数据库
        public bool Contains(Database db)
        {
            if (null == db) { return false; }

            if (m_DbStyleSizeDict.ContainsKey(db))
            {
                return true;
            }

            return false;
        }

        // 判断是否包含指定的文字样式
        public bool Contains(ObjectId objId)
        {
            if (objId.IsNull) { return false; }

            return Contains(objId.Database, objId);
        }
       
        // 判断指定的数据库中是否包含指定的文字样式
        public bool Contains(Database db, ObjectId objId)
        {
            // Both levels must match; a known database without this style and an unknown database
            // both give false.
            if(Contains(db))
            {
                if( m_DbStyleSizeDict[db].ContainsKey(objId))
                {
                    return true;
                }
            }

            return false;
        }

        // 获得文字样式的高度
        public bool GetFontSize(Database db, ObjectId objId, out double fontSize)
        {
            // The out value is 0.0 on every failing path, so callers must check the return value
            // rather than test for zero.
            fontSize = 0.0;

            // 如果数据库无效，则退出
            if (null == db) { return false; }

            // 如果文字样式无效，则退出
            if (objId.IsNull) { return false; }

            // 如果数据库或文字样式无效，则退出
            if (!Contains(db, objId)) { return false;}

            // 得到文字样式
            fontSize = m_DbStyleSizeDict[db][objId];

            return true;
        }

        // 获得文字样式的高度
        public bool GetFontSize(ObjectId objId, out double fontSize)
        {
            fontSize = 0.0;

            if (objId.IsNull) { return false; }

            return GetFontSize(objId.Database, objId, out fontSize);
        }

        // 设置数据结构中文字样式的高度
        public void UpdateFontSize(Database db, ObjectId objId, double fontSize)
        {
            // 如果数据库不包含该文字样式，则退出
            if (Contains(db, objId))
            {
                // Unlike Add, this never inserts: styles or databases not yet cached are silently
                // ignored.
                m_DbStyleSizeDict[db][objId] = fontSize;
            }
        }

        // 设置数据结构中文字样式的高度
        public void UpdateFontSize(ObjectId objId, double fontSize)
        {
            if (objId.IsNull) { return; }

            // Guards the overload below, whose Contains call would otherwise be passed a null
            // database.
            if (null == objId.Database) { return; }

            UpdateFontSize(objId.Database, objId, fontSize);
        }

        // 获取文字样式的高度
        private double GetTextStyleTextSize(ObjectId txtStyleId)
        {
            double dblTextSize = 0.0;

            if (txtStyleId.IsNull) { return 0.0; }

            TextStyleTableRecord txtStyle = null;
           
            try
            {
                // 获得文字样式
                DBObject dbObj = txtStyleId.Open(OpenMode.ForRead);
                if (dbObj != null)
                {
                    // 如果文字对象不存在，退出
                    txtStyle = dbObj as TextStyleTableRecord;
                    if (null != txtStyle)
                    {
                        // 获得文字样式的高度
                        dblTextSize = txtStyle.TextSize;
                        // A height below 1e-10 is treated as zero, meaning the style has no fixed
                        // height, so the record's PriorSize is used instead; e.g. TextSize 0 with
                        // PriorSize 2.5 yields 2.5.
                        if (dblTextSize < 0.0000000001)
                        {
                            dblTextSize = txtStyle.PriorSize;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // Returns whatever height was read before the exception, which is 0.0 if the
                // record never opened.
                return dblTextSize;
            }
            finally { if (null != txtStyle) { txtStyle.Close(); } }
            return dblTextSize;
        }


    }

    // 存储设置框中显示的文字样式值
    public class ZwTextStyleNet
    {
        /// <summary>
        /// Static, so one cache of style heights is shared by every ZwTextStyleNet instance.
        /// </summary>
        public static ZwTextStyleSizeManager textSizeManger = new ZwTextStyleSizeManager();
        // 得到文字样式
        public FontMetaInfo DisplayTextStyle { get; set; }
        public bool NeedSetValue { get; set; }
        /// <summary>
        /// Set from the selection scan in GetTextStyleIdOfSelectedObjects and reset at the start of
        /// each GetDisplayTextStyle call.
        /// </summary>
        public bool ObjectWithNoTextSelected { get; set; }

        private List<FontMetaInfo> m_textstyleList = new List<FontMetaInfo>();
        public List<FontMetaInfo> TextStyleList
        {
            get { return m_textstyleList; }
            set { m_textstyleList = value; }
        }
        public ZwTextStyleNet()
        { 
            NeedSetValue=true;
            ObjectWithNoTextSelected = false;
        }

        /// <summary>
        /// Frees each entry's bitmap handle before clearing, since dropping the list alone would
        /// leave the native bitmaps allocated.
        /// </summary>
        public void ReleaseInfoList()
        {
            if (  m_textstyleList.Count > 0 )
            {
                foreach (FontMetaInfo info in m_textstyleList)
                {
                    ReleaseBitmap(info);
                }
                m_textstyleList.Clear();
            }
        }

        // 释放文字BMP
        public void ReleaseBitmap(FontMetaInfo info)
        {
            if (  null == info || info.bmpHandle == IntPtr.Zero)
            {
                return;
            }

            Utilities.ReleaseBitmap(info.bmpHandle);
            // Zeroing the handle makes a second release of the same entry a no-op through the
            // check above.
            info.bmpHandle = IntPtr.Zero;
        }


        // 得到当前图中的所有文字样式
        public List<FontMetaInfo> GetAllTextStylesFromDb()
        {
            // 清空列表
            ReleaseInfoList();

            Database db = ZwDocNet.CurDwg();
            if (null == db) { return m_textstyleList; }

            TextStyleTable txtTbl = null;
            try
            {
                DBObject dbObj = db.TextStyleTableId.Open(OpenMode.ForRead);

                if (null == dbObj) { return m_textstyleList; }

                txtTbl = dbObj as TextStyleTable;
                if (null == txtTbl) 
                {
                    dbObj.Close();
                    return m_textstyleList; 
                }

                // Entries that GetTextStyleInfoFromId rejects (dependent, shape-file or unreadable
                // records) come back null and are left out.
                foreach (ObjectId textid in txtTbl)
                {
                    FontMetaInfo info = GetTextStyleInfoFromId(textid);
                    if (null != info)
                    {
                        m_textstyleList.Add(info);
                    }
                }
            }
            catch (System.Exception)
            {
                // An exception mid-scan returns the styles gathered so far rather than an empty
                // list.
                return m_textstyleList;
            }
            finally { if (null != txtTbl) { txtTbl.Close(); } }
            
            return m_textstyleList;
            
        }

        public FontMetaInfo GetTextStyleInfoFromId(ObjectId textstyleRecId)
        {
            FontMetaInfo info = null;

            if (textstyleRecId.IsNull || !textstyleRecId.IsValid)
            {
                return info;
            }

            TextStyleTableRecord textstyle = null;
           
            try
            {
                DBObject dbObj = textstyleRecId.Open(ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead);
                if (null == dbObj) { return info; }

                textstyle = dbObj as TextStyleTableRecord;
                if (null == textstyle) 
                {
                    dbObj.Close();
                    return info; 
                }

                // Styles marked dependent are skipped; the record is closed here and textstyle
                // cleared so the finally block does not close it a second time.
                if (textstyle.IsDependent)
                {
                    dbObj.Close();
                    textstyle = null;
                    return info;
                }
                // Shape-file styles are skipped the same way, so only regular text fonts get a
                // list entry and preview.
                if (textstyle.IsShapeFile)
                {
                    dbObj.Close();
                    textstyle = null;
                    return info;
                }

                info = new FontMetaInfo();
                info.ObjectId = textstyleRecId;
                info.sName = textstyle.Name;

                // A blank name still yields an entry with its id and name but no bitmap, so
                // callers must cope with a zero bmpHandle.
                if (null == textstyle.Name || string.Compare(textstyle.Name.Trim(), "", true) == 0)
                {
                    return info;
                }
                info.bmpHandle = GetBitmapForTextStyle(textstyle.Name);
            }
            catch (System.Exception)
            {
                return info;
            }
            finally { if (null != textstyle) { textstyle.Close(); } }
            
            return info;
            
        }

        private IntPtr GetBitmapForTextStyle(string textstylename)
        {
            if (String.IsNullOrEmpty(textstylename.Trim()))
            {
                return IntPtr.Zero;
            }

            // The preview bitmap shows the sample text "AaBbCc" in the named style; the handle is
            // owned by the FontMetaInfo until ReleaseBitmap frees it.
            return Utilities.DrawTextStyleBitmap(textstylename, "AaBbCc");
        }
        
        public ObjectId GetTextStyleIdOfSelectedObjects()
        {
            ObjectId setTextstyleId = ObjectId.Null;

            if (null == ZwDocNet.CurDwg()) { return setTextstyleId; }

            // With no implied (pick-first) selection the result is ObjectId.Null, and
            // ObjectWithNoTextSelected is left as it was.
            if (null == ZwDocNet.ImpliedSelection || ZwDocNet.ImpliedSelection.Count <= 0)
            {
                return setTextstyleId;
            }

            // get the common font for selection set
            bool noText = false;
            // The common style id comes from the selection's uniform-info helper, which also
            // reports through noText whether the selection lacked text; that flag is copied to the
            // property.
            setTextstyleId = ZwDocNet.ImpliedSelUniformInfos.getSameTextStyleId(ref noText);
            ObjectWithNoTextSelected = noText;

            return setTextstyleId;
        }

        // 获取设置框中显示的文字样式
        public FontMetaInfo GetDisplayTextStyle()
        {
            // An empty FontMetaInfo is returned when no id is found or when a non-empty list has
            // no match; only the direct lookup at the else branch can return null.
            FontMetaInfo info = new FontMetaInfo();
          
            ObjectId objId = ObjectId.Null;

            // initialize no text selected 
            ObjectWithNoTextSelected = false;

            // Selected objects take priority, so the box shows their shared style rather than the
            // drawing's current style.
            if (ZwDocNet.IsObjectSelected())
            {
                objId = GetTextStyleIdOfSelectedObjects();
            }
            else
            {
                // 取得当前文字样式ID
                objId = GetDefaultTextStyleId();
            }

            // 如果当前文字样式无效，则退出
            if (objId != ObjectId.Null)
            {
                if (m_textstyleList != null && m_textstyleList.Count > 0)
                {

                    // 从文字样式列表中得到当前的文字样式
                    foreach (FontMetaInfo textinfo in m_textstyleList)
                    {
                        // ObjectId on FontMetaInfo is checked by type before casting, so entries
                        // holding anything else are skipped.
                        if (textinfo.ObjectId is ObjectId)
                        {
                            ObjectId infoObjId = (ObjectId)textinfo.ObjectId;
                            if (infoObjId.IsValid)
                            {
                                if (infoObjId == objId)
                                {
                                    info = textinfo;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no cached list the record is opened directly, which also creates a new
                    // bitmap the caller must release.
                    info = GetTextStyleInfoFromId(objId);
                }
            }
  
          
            return info;
        }

        // 设置当前文字样式
        public void SetDefaultTextStyleId(object ts, double textsize)
        {
            // 判断是否有数据库
            if (null == ZwDocNet.CurDwg() || !(ts is ObjectId)) { return; }

            // 判断文字样式是否有效
            ObjectId setTextstyleId = (ObjectId)ts;
            if (setTextstyleId.IsNull || !setTextstyleId.IsValid) { return; }

            // While objects are selected in pick-first, the current style is not changed, so
            // picking a style in the box does not alter the drawing's default.
            if (ZwSoft.ZwCAD.Internal.Utils.IsSelectObjectsInPickFirst()) 
            {
                return;
            }

            // 当前文档
            Document zcaddoc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // 锁定当前文档
            string strCmdName = "TEXTSTYLE CONTROL";
            string strGlobalCmdName = "TEXTSTYLE CONTROL";
            using (DocumentLock docLock = zcaddoc.LockDocument(DocumentLockMode.Write, strCmdName, strGlobalCmdName, true))
            {

                // 如果文字样式与当前文字样式不匹配，则赋当前文字样式的值
                if (zcaddoc.Database.Textstyle != setTextstyleId)
                {
                    zcaddoc.Database.Textstyle = setTextstyleId;
                    ZwSoft.ZwCAD.ApplicationServices.Application.SetSystemVariable("TEXTSIZE", textsize);
                }
            }
        }

        // 取得默认的文字样式的ID
        public ObjectId GetDefaultTextStyleId()
        {
            // 判断是否有数据库对象
            if (null == ZwDocNet.CurDwg()) { return ObjectId.Null; }

            // Returns the drawing's current style even if it was filtered out of the list, so
            // GetDisplayTextStyle can find no matching entry.
            return ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.Textstyle;
        }

    }
    #endregion
}
