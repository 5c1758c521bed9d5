/*
 * Supplies coordinate-system data for a selection list and switches the active UCS. GetDefautUCS
 * refills the static VcList with fixed entries, each a resource-table name, a 32x32 image and a
 * UCSFlags value, then copies them into defaultList. GetUcsofDb reads the named UCSs saved in the
 * active drawing, and GetAllUCS puts them after the fixed entries. GetCurUCS reads the UCSNAME and
 * WORLDUCS system variables and picks entries out of defaultList by position, so the constructor's
 * fill must run first. SetCurUCS changes the UCS only by sending command strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Drawing;
using ZwRibbonBase;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;

namespace GarreBex
{
    public class ZwUCSNet
    {
        /// <summary>
        /// Filled by GetDefautUCS in VcList order. GetCurUCS indexes it by flag value, so each
        /// entry's position must equal its UCSFlags value.
        /// </summary>
        public List<UCSInfo> defaultList = new List<UCSInfo>();
        //初始化列表
        public ZwUCSNet()
        {
            // GetAllUCS and GetCurUCS read defaultList, so it is filled here before any call to
            // them.
            GetDefautUCS();
        }

        //获取所有的用户坐标系
        public List<UCSInfo> GetUcsofDb()
        {
            // Opens the active drawing's UCS table read-only and adds one entry per record.
            // Returns an empty list when there is no drawing or the table cannot be opened. An
            // exception on one record is swallowed, and the loop goes on to the next record.
            List<UCSInfo> retList = new List<UCSInfo>();
            var db = ZwDocNet.CurDwg();
            if (db == null)
            {
                return retList;
            }
            UcsTable table = null;
            try
            {
                var dbObj = db.UcsTableId.Open(OpenMode.ForRead);
                if (null == dbObj)
                {
                    return retList;
                }
                table = dbObj as UcsTable;
                if (null == table)
                {
                    // This object is not closed by the finally block, which closes only table, so
                    // it is closed here.
                    dbObj.Close();
                    return retList;
                }

                foreach (var id in table)
                {
                    UcsTableRecord record = null;
                    try
                    {
                        var obj = id.Open(OpenMode.ForRead);
                        if (null == obj)
                        {
                            continue;
                        }
                        record = obj as UcsTableRecord;
                        if (null == record)
                        {
                            obj.Close();
                            continue;
                        }
                        // 10 marks a UCS read from the drawing. GetCurUCS gives the same value to
                        // a current name that matches no fixed entry.
                        int flag = 10;
                        UCSInfo info = new UCSInfo();
                        info.szUcsName = record.Name;
                        info.ucsFlag = flag;
                        retList.Add(info);
                    }
                    catch { }
                    finally
                    {
                        // Closes each opened record even when reading it throws, so no record
                        // stays open.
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
            return retList;
        }
        //获取所有的用户坐标系
        public List<UCSInfo> GetAllUCS()
        {
            // Keeps the fixed entries whose flag lies from 0 through UCS_FLAG_RIGHT, then appends
            // the drawing's named UCSs, so fixed entries always come first.
            List<UCSInfo> retList = new List<UCSInfo>();
            foreach (UCSInfo ucsInfo in defaultList)
            {
                if ((ucsInfo.ucsFlag > -1) && (ucsInfo.ucsFlag <= (int)UCSFlags.UCS_FLAG_RIGHT))
                {
                    retList.Add(ucsInfo);
                }
            }
            retList.AddRange(GetUcsofDb());
            return retList;
        }

        //5.0用户坐标系提取
        public void GetDefautUCS()
        {
            // Clearing first lets repeated calls rebuild the list without duplicates. VcList is
            // static and is also cleared and refilled, so every instance sees the latest load.
            defaultList.Clear();

            LoadVcList();

            foreach (KeyValuePair<int, ViewCoord> item in VcList)
            {
                UCSInfo info = new UCSInfo();
                info.szUcsName = item.Value.sName;
                info.ucsFlag = item.Value.iType;
                defaultList.Add(info);
            }
        }

        //获取当前用户坐标系
        public UCSInfo GetCurUCS()
        {
            // There are three cases. If UnNamedUCSInfo is true, the NONAME entry is used. An empty
            // UCSNAME with WORLDUCS set gives the WORLD entry. Otherwise the name is matched
            // against the fixed entries. For example, UCSNAME "MyUcs" with no match returns a new
            // info holding "MyUcs" and flag 10.
            UCSInfo info = new UCSInfo();
            bool IsNameUCS = true;
            if (UnNamedUCSInfo())
            {
                info = defaultList[(int)UCSFlags.UCS_FLAG_NONAME];
            }
            else
            {
                string szName = Application.GetSystemVariable("UCSNAME").ToString();
                if (szName == "")
                {
                    info = defaultList[(int)UCSFlags.UCS_FLAG_WORLD];
                }
                else
                {
                    foreach (UCSInfo sinfo in defaultList)
                    {
                        // The match ignores case and checks only flags above WORLD through RIGHT,
                        // so the NONAME, NAME and PRE entries can never match a name.
                        if ((sinfo.ucsFlag > (int)UCSFlags.UCS_FLAG_WORLD) && (sinfo.ucsFlag <= (int)UCSFlags.UCS_FLAG_RIGHT)
                            && (string.Compare(sinfo.szUcsName, szName, true) == 0))
                        {
                            info = sinfo;
                            IsNameUCS = false;
                            break;
                        }
                    }
                    if (IsNameUCS)
                    {
                        info.szUcsName = szName;
                        info.ucsFlag = 10;
                    }
                }
            }
            return info;
        }

        //设置当前用户坐标系
        public void SetCurUCS(int flag, string name)
        {
            // Flags from 0 through UCS_FLAG_PRE with no case here (NONAME, NAME, PRE) reach
            // default and return without a command. For them the name argument is ignored.
            if ((flag > -1) && (flag <= (int)UCSFlags.UCS_FLAG_PRE))
            {
                switch (flag)
                {
                    case (int)UCSFlags.UCS_FLAG_WORLD:                //世界坐标
                        // The ^C^C prefix cancels any command in progress before the UCS command
                        // runs.
                        ZwNetBase.ExecuteCommand("^C^C_UCS _World");
                        return;

                    case (int)UCSFlags.UCS_FLAG_TOP:                  //俯视轴
                        ZwNetBase.ExecuteCommand("^C^C_UCS _Top");
                        return;

                    case (int)UCSFlags.UCS_FLAG_BOTTOM:               //仰视轴
                        ZwNetBase.ExecuteCommand("^C^C_UCS _Bottom");
                        return;

                    case (int)UCSFlags.UCS_FLAG_FRONT:                //前视轴  
                        ZwNetBase.ExecuteCommand("^C^C_UCS _Front");
                        return;

                    case (int)UCSFlags.UCS_FLAG_BACK:                 //后视轴  
                        ZwNetBase.ExecuteCommand("^C^C_UCS _Back");
                        return;

                    case (int)UCSFlags.UCS_FLAG_LEFT:                 //左视轴
                        ZwNetBase.ExecuteCommand("^C^C_UCS _Left");
                        return;

                    case (int)UCSFlags.UCS_FLAG_RIGHT:                //右视轴
                        ZwNetBase.ExecuteCommand("^C^C_UCS _Right");
                        return;

                    default:
                        return;
                }
            }

            // Only flags outside 0..UCS_FLAG_PRE get here. They restore a saved UCS by name.
            // Double quotes are stripped so the name cannot close the quoted argument early:
            // My"Ucs becomes _UCS _R "MyUcs". A null name sends nothing.
            if (name != null)
            {
                ZwNetBase.ExecuteCommand("^C^C_UCS _R \"" + name.Replace("\"", "") + "\"");
            }
        }

        //是否低于1个用户坐标系
        public bool PreviousUcsInfo()
        {
            // Returns true when Utilities.NumberofSavedUCS() is 1 or more, false for 0 or less.
            bool bEnable;
            if (Utilities.NumberofSavedUCS() < 1)
            {
                bEnable = false;
            }
            else
            {
                bEnable = true;
            }
            return bEnable;
        }

        //是否为未命名坐标系
        public bool UnNamedUCSInfo()
        {
            // True only when UCSNAME is empty and WORLDUCS converts to false. In the world UCS
            // WORLDUCS is true, so the result is false even though the name is empty.
            string UCSName = Application.GetSystemVariable("UCSNAME").ToString();
            bool bWorldUCS = Convert.ToBoolean(Application.GetSystemVariable("WORLDUCS"));
            bool bResult;
            if ((UCSName == "") && (bWorldUCS == false))  //未命名
            {
                bResult = true;
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        //从Flag，sName和bmap数据生一个ViewCoord(使用资源表)
        private static ViewCoord GetViewCoord(string name, string sImage, int flag)
        {
            // The image comes through an "as" cast, so iImage is null when the returned bitmap
            // object is not an ImageSource.
            return new ViewCoord()
            {
                iType = flag,
                sName = SupportResourceUtil.GetString(name),
                iImage = SupportResourceUtil.GetBitmap(sImage, new System.Drawing.Size(32, 32)) as System.Windows.Media.ImageSource
            };
        }

        //UCSview更新列表
        public static Dictionary<int, ViewCoord> VcList = new Dictionary<int, ViewCoord>();
        /// <summary>
        /// Keyed by flag value, so Add throws if two UCSFlags constants share a value. NONAME and
        /// NAME use the same resource name and image, so they differ only in iType.
        /// </summary>
        public static void LoadVcList()
        {
            VcList.Clear();
            VcList.Add((int)UCSFlags.UCS_FLAG_WORLD, GetViewCoord("ID_RB1873", "ZWRC_UCSW", (int)UCSFlags.UCS_FLAG_WORLD));
            VcList.Add((int)UCSFlags.UCS_FLAG_TOP, GetViewCoord("ID_RB1913", "ZWRC_VIETOP", (int)UCSFlags.UCS_FLAG_TOP));
            VcList.Add((int)UCSFlags.UCS_FLAG_BOTTOM, GetViewCoord("ID_RB1903", "ZWRC_VIEBOT", (int)UCSFlags.UCS_FLAG_BOTTOM));
            VcList.Add((int)UCSFlags.UCS_FLAG_FRONT, GetViewCoord("ID_RB1904", "ZWRC_VIEFRO", (int)UCSFlags.UCS_FLAG_FRONT));
            VcList.Add((int)UCSFlags.UCS_FLAG_BACK, GetViewCoord("ID_RB1902", "ZWRC_VIEBAC", (int)UCSFlags.UCS_FLAG_BACK));
            VcList.Add((int)UCSFlags.UCS_FLAG_LEFT, GetViewCoord("ID_RB1905", "ZWRC_VIELEF", (int)UCSFlags.UCS_FLAG_LEFT));
            VcList.Add((int)UCSFlags.UCS_FLAG_RIGHT, GetViewCoord("ID_RB1908", "ZWRC_VIERIG", (int)UCSFlags.UCS_FLAG_RIGHT));
            VcList.Add((int)UCSFlags.UCS_FLAG_NONAME, GetViewCoord("ID_RB1840", "ZWRC_UCS", (int)UCSFlags.UCS_FLAG_NONAME));
            VcList.Add((int)UCSFlags.UCS_FLAG_NAME, GetViewCoord("ID_RB1840", "ZWRC_UCS", (int)UCSFlags.UCS_FLAG_NAME));
            VcList.Add((int)UCSFlags.UCS_FLAG_PRE, GetViewCoord("ID_RB1865", "ZWRC_UCSPRE", (int)UCSFlags.UCS_FLAG_PRE));
        }
    }
}
