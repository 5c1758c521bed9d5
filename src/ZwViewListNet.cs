/*
 * Supplies data for a view selection list and sets or reports the current view. LoadViewList
 * refills the static ViewList with twelve resource-table entries keyed 0 to 11. GetDedualtView
 * keeps the preset entries below key 10 in ViewListDef. GetViewofModelSpace and
 * GetViewofPaperSpace read the drawing's named views into separate lists, flagged 10 and 11.
 * GetCurViewInfo looks the editor's current view up in those three lists, so it only finds named
 * views that the list methods have already loaded. SetCurView applies a preset or restores a named
 * view by sending -VIEW commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using ZwRibbonBase;

using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;

namespace GarreBex
{
    public class ZwViewNet
    {
        /// <summary>
        /// Static and shared by every instance, and rebuilt each time GetDedualtView runs. Keys
        /// equal each entry's iType.
        /// </summary>
        public static Dictionary<int, ViewCoord> ViewList = new Dictionary<int, ViewCoord>();
        /// <summary>
        /// GetCurViewInfo indexes this by position (viewFlag - 1 or 0), so entry order must follow
        /// the ViewIndex values.
        /// </summary>
        public List<ZwViewListInfo> ViewListDef = new List<ZwViewListInfo>();
        public List<ZwViewListInfo> ViewListofMS = new List<ZwViewListInfo>();
        public List<ZwViewListInfo> ViewListofPS = new List<ZwViewListInfo>();
        public ZwViewListInfo Viewinfo = new ZwViewListInfo();
        private ViewFlags flag;

        public bool NeedSetCurSel = true;
        //设置
        public ZwViewNet()
        {
            // Fills ViewListDef so GetCurViewInfo has preset entries to index.
            GetDedualtView();
        }

        //从Flag，sName和bmap数据生一个ViewCoord(使用资源表)
        private static ViewCoord GetViewCoord(string name, string sImage, int flag)
        {
            // iImage is null when the bitmap object returned is not an ImageSource, because of the
            // "as" cast.
            return new ViewCoord()
            {
                iType = flag,
                sName = SupportResourceUtil.GetString(name),
                iImage = SupportResourceUtil.GetBitmap(sImage, new System.Drawing.Size(32, 32)) as System.Windows.Media.ImageSource
            };
        }

        //View下拉列表初始化(使用资源表)
        public static void LoadViewList()
        {
            // Keys 10 and 11 reuse the name resource of key 9 and differ only by image.
            // GetDedualtView's "< 10" test leaves both out of ViewListDef.
            ViewList.Clear();
            ViewList.Add(0, GetViewCoord("ID_RB1913", "ZWRC_VIETOP", 0));
            ViewList.Add(1, GetViewCoord("ID_RB1903", "ZWRC_VIEBOT", 1));
            ViewList.Add(2, GetViewCoord("ID_RB1905", "ZWRC_VIELEF", 2));
            ViewList.Add(3, GetViewCoord("ID_RB1908", "ZWRC_VIERIG", 3));
            ViewList.Add(4, GetViewCoord("ID_RB1904", "ZWRC_VIEFRO", 4));
            ViewList.Add(5, GetViewCoord("ID_RB1902", "ZWRC_VIEBAC", 5));
            ViewList.Add(6, GetViewCoord("ID_RB1911", "ZWRC_VIESWI", 6));
            ViewList.Add(7, GetViewCoord("ID_RB1909", "ZWRC_VIESEI", 7));
            ViewList.Add(8, GetViewCoord("ID_RB1906", "ZWRC_VIENEI", 8));
            ViewList.Add(9, GetViewCoord("ID_RB1907", "ZWRC_VIENWI", 9));
            ViewList.Add(10, GetViewCoord("ID_RB1907", "ZWRC_UCSVIE", 10));
            ViewList.Add(11, GetViewCoord("ID_RB1907", "ZWRC_LAYNEW", 11));
        }

        //View默认视图提取
        public List<ZwViewListInfo> GetDedualtView()
        {
            // Returns the field list itself, not a copy, so a caller's reference sees later
            // rebuilds. Keys 10 and 11 are always dropped. Which low keys are kept depends on
            // ZW_ORTHO_NONE, since only flags above it pass.
            ViewListDef.Clear();

            LoadViewList();

            foreach (KeyValuePair<int, ViewCoord> item in ViewList)
            {
                ZwViewListInfo info = new ZwViewListInfo();
                info.ViewName = item.Value.sName;
                info.Flag = item.Value.iType;
                if (info.Flag > (int)ViewIndex.ZW_ORTHO_NONE && info.Flag < 10)
                {
                    ViewListDef.Add(info);
                }
            }

            return ViewListDef;
        }

        //View感兴趣视图提取(ModelSpace)
        public List<ZwViewListInfo> GetViewofModelSpace()
        {
            // Clearing first means an open failure returns an empty list: the previous contents
            // are discarded, not kept.
            ViewListofMS.Clear();

            var db = ZwDocNet.CurDwg();
            if (db == null)
            {
                return ViewListofMS;
            }
            ViewTable table = null;
            try
            {
                var dbObj = db.ViewTableId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return ViewListofMS;
                }
                table = dbObj as ViewTable;
                if (null == table)
                {
                    // Closed here because the finally block closes only table, which is still null
                    // at this point.
                    dbObj.Close();
                    return ViewListofMS;
                }

                foreach (var id in table)
                {
                    ViewTableRecord record = null;
                    try
                    {
                        var obj = id.Open(OpenMode.ForRead);
                        if (null == obj)
                        {
                            continue;
                        }
                        record = obj as ViewTableRecord;
                        if (null == record)
                        {
                            obj.Close();
                            continue;
                        }
                        ZwViewListInfo info = new ZwViewListInfo();

                        // Only model-space views are kept. Paper-space records are read and
                        // skipped, and GetViewofPaperSpace collects them instead.
                        if (!record.IsPaperspaceView) //模型空间
                        {
                            info.ViewName = record.Name;
                            // 10 marks a named model-space view. It matches key 10 of ViewList,
                            // which ViewListDef leaves out.
                            info.Flag = 10;
                            ViewListofMS.Add(info);
                        }
                    }
                    catch { }
                    finally
                    {
                        // Runs even when reading the record throws, so every opened record is
                        // closed.
                        if (null != record)
                        {
                            record.Close();
                        }
                    }
                }
            }
            catch { }
            finally
            {
                if (null != table)
                {
                    table.Close();
                }
            }
            return ViewListofMS;
        }

        //View感兴趣视图提取(PaperSpace)
        public List<ZwViewListInfo> GetViewofPaperSpace()
        {
            // Same walk as GetViewofModelSpace with the test reversed, and flag 11 for each
            // paper-space view.
            ViewListofPS.Clear();

            var db = ZwDocNet.CurDwg();
            if (db == null)
            {
                return ViewListofPS;
            }
            ViewTable table = null;
            try
            {
                var dbObj = db.ViewTableId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return ViewListofPS;
                }
                table = dbObj as ViewTable;
                if (null == table)
                {
                    dbObj.Close();
                    return ViewListofPS;
                }

                foreach (var id in table)
                {
                    ViewTableRecord record = null;
                    try
                    {
                        var obj = id.Open(OpenMode.ForRead);
                        if (null == obj)
                        {
                            continue;
                        }
                        record = obj as ViewTableRecord;
                        if (null == record)
                        {
                            obj.Close();
                            continue;
                        }
                        ZwViewListInfo info = new ZwViewListInfo();

                        if (record.IsPaperspaceView) //图纸空间
                        {
                            info.ViewName = record.Name;
                            // 11 marks a named paper-space view. It matches key 11 of ViewList,
                            // which ViewListDef also leaves out.
                            info.Flag = 11;
                            ViewListofPS.Add(info);
                        }
                    }
                    catch { }
                    finally
                    {
                        if (null != record)
                        {
                            record.Close();
                        }
                    }
                }
            }
            catch { }
            finally
            {
                if (null != table)
                {
                    table.Close();
                }
            }
            return ViewListofPS;
        }

        //是否当前平行视口
        public bool IsPaperSpaceofView()
        {
            // Returns false with no open drawing, so the system variables are only read when a
            // drawing exists.
            if (ZwDocNet.CurDwg() == null)
            {
                return false;
            }

            object tileMode = Application.GetSystemVariable("TILEMODE");
            object cvport = Application.GetSystemVariable("CVPORT");

            // True only on a layout (TILEMODE 0) with the paper-space viewport active (CVPORT 1).
            // The casts expect both values boxed as short, and any other boxed type throws
            // InvalidCastException.
            if ((short)tileMode != 0 || (short)cvport != 1)
            {
                return false;
            }
            return true;
        }

        //设置当前视图
        public void SetCurView(int flag, string name)
        {
            // Preset flags map to fixed -VIEW options. A flag outside this range, or one in range
            // with no case, falls through to the restore command below.
            if (flag > (int)ViewIndex.ZW_ORTHO_NONE && flag <= (int)ViewIndex.ZW_ORTHO_NORTHWEST)
            {
                switch (flag)
                {
                    case (int)ViewIndex.ZW_ORTHO_TOP:               //俯视图
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Top");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_BOTTOM:            //仰视图
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Bottom");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_LEFT:              //左视图
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Left");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_RIGHT:             //右视图
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Right");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_FRONT:             //前视图  
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Front");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_BACK:              //后视图  
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Back");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_SOUTHWEST:			//Swiso视图 
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Swiso");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_SOUTHEAST:			//Seiso视图 
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Seiso");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_NORTHEAST:			//Neiso视图 
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Neiso");
                        return;

                    case (int)ViewIndex.ZW_ORTHO_NORTHWEST:			//Nwiso视图 
                        ZwNetBase.ExecuteCommand("^C^C_-VIEW _Nwiso");
                        return;
                }
            }
            // A null name becomes "". Quotes are stripped so the name cannot close the argument
            // early, and the trailing \r ends the command input.
            ZwNetBase.ExecuteCommand("^C^C_-VIEW _Restore \"" + (name ?? "").Replace("\"", "") + "\"\r");
        }

        //从CAD获取VIEW下拉列表当前条目 
        public ZwViewListInfo GetCurViewInfo()
        {
            // Returned unchanged when there is no drawing or no list entry matches.
            ZwViewListInfo info = new ZwViewListInfo();

            if (ZwDocNet.CurDwg() == null)
            {
                return info;
            }

            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            ViewTableRecord vtr = doc.Editor.GetCurrentView();	//获取当前视图

            // An empty name marks an unsaved current view, which is matched through its
            // orthographic type instead of by name.
            if (vtr.Name == "")
            {
                int viewFlag = 0;
                OrthographicView orView = vtr.ViewOrthographic;
                // The six orthographic types are turned into ViewIndex value + 1, so viewFlag - 1
                // below points to position ViewIndex. For example, TopView gives ZW_ORTHO_TOP + 1
                // and selects ViewListDef[ZW_ORTHO_TOP]. Types with no case here keep their raw
                // OrthographicView value.
                viewFlag = (int)orView;
                if (viewFlag > (int)ViewIndex.ZW_ORTHO_NONE && viewFlag <= (int)ViewIndex.ZW_ORTHO_NORTHWEST)
                {
                    switch (orView)
                    {
                        case OrthographicView.BottomView:
                            {
                                viewFlag = (int)ViewIndex.ZW_ORTHO_BOTTOM + 1;
                                break;
                            }
                        case OrthographicView.FrontView:
                            {
                                viewFlag = (int)ViewIndex.ZW_ORTHO_FRONT + 1;
                                break;
                            }
                        case OrthographicView.LeftView:
                            {
                                viewFlag = (int)ViewIndex.ZW_ORTHO_LEFT + 1;
                                break;
                            }
                        case OrthographicView.BackView:
                            {
                                viewFlag = (int)ViewIndex.ZW_ORTHO_BACK + 1;
                                break;
                            }
                        case OrthographicView.RightView:
                            {
                                viewFlag = (int)ViewIndex.ZW_ORTHO_RIGHT + 1;
                                break;
                            }
                        case OrthographicView.TopView:
                            {
                                viewFlag = (int)ViewIndex.ZW_ORTHO_TOP + 1;
                                break;
                            }
                    }
                }
                // An index at or beyond ViewListDef.Count throws ArgumentOutOfRangeException. A
                // non-orthographic view selects the first entry. Any other value keeps the empty
                // info.
                if (viewFlag > 0)
                {
                    info = ViewListDef[viewFlag - 1];
                }
                else if (viewFlag == (int)OrthographicView.NonOrthoView)
                {
                    info = ViewListDef[0];
                }
            }
            else if (vtr.IsPaperspaceView)
            {
                // The name match ignores case. Only views read by the last GetViewofPaperSpace
                // call can match.
                foreach (ZwViewListInfo sinfo in ViewListofPS)
                {
                    if (string.Compare(vtr.Name, sinfo.ViewName, true) == 0)
                    {
                        info = sinfo;
                        break;
                    }
                }
            }
            else
            {
                // Same lookup against ViewListofMS, so it depends on the last GetViewofModelSpace
                // call.
                foreach (ZwViewListInfo sinfo in ViewListofMS)
                {
                    if (string.Compare(vtr.Name, sinfo.ViewName, true) == 0)
                    {
                        info = sinfo;
                        break;
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// 文档状态
        /// </summary>
        private enum ViewFlags
        {
            /// <summary>
            /// 不存在
            /// </summary>
            None = 0,
            /// <summary>
            /// 初始化
            /// </summary>
            Init = 1,
            /// <summary>
            /// 刷新
            /// </summary>
            Refresh = 2
        }
    }
}
