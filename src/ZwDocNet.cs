/*
 * Turns events from the host CAD application into deferred UI refresh messages. System-variable
 * changes, command and lisp start/end, implied-selection changes and document activation only set
 * bits in two flag sets, m_updateFlags and m_sysVarUpdate. The Idle handler later sends the
 * messages those bits call for through the shared message centre and clears each bit it services.
 * Document activation moves the per-document event subscriptions to the newly active document and
 * re-reads its implied selection into a static selection set. The locked-object helpers filter
 * that same static selection set. Constructing an instance hooks the application events, and
 * unRegCtxReactor removes them.
 */
using System;
 using System.Collections.Generic;
 using ZwSoft.ZwCAD.ApplicationServices;
 using ZwSoft.ZwCAD.EditorInput;
 using ZwSoft.ZwCAD.DatabaseServices;
 using ZwSoft.ZwCAD.Runtime;
using ZwRibbonBase;

namespace GarreBex
{
    /// <summary>
    /// Instance members hold the current document and the pending flags. Static members hold
    /// selection and command state that callers read without an instance, so they reflect whichever
    /// instance's handlers updated them last.
    /// </summary>
    public class ZwDocNet
    {
        #region message centre
        /// <summary>
        /// A field initializer reads ZwWpfHelp.m_MsgCenter once, when the instance is created.
        /// Reassigning ZwWpfHelp.m_MsgCenter afterwards does not change this field, although some
        /// sends below go through ZwWpfHelp.m_MsgCenter directly.
        /// </summary>
        private CWpfMessageCenter m_MsgCenter = ZwWpfHelp.m_MsgCenter;
        #endregion
        #region update flags and selection state
        /// <summary>
        /// Each member is a distinct power of two, so several pending refreshes combine with | in
        /// one int and are tested and cleared one bit at a time. Bits are set by
        /// ZcadApp_SystemVariableChanged, regCtxReactor, SetNeedActivateAllCC and the CommandEnded
        /// handler, and are consumed by ZcadApp_Idle.
        /// </summary>
        private enum SysVarUpdateFlags : int
        {
            None = 0x0,
            FieldDispUpdate = 0x1,
            UCSIconUpdate = 0x2,
            AttModeUpdate = 0x4,
            AppPlusHide = 0x8,
            RibbonTabHide = 0x10,
            XrefEdit = 0x20,
            XrefEditOn = 0x40,

            /// <summary>
            /// Each FCmp bit pairs with one FCMP* system variable of the same spelling. For several
            /// of them, the idle pass reads the variable's current value and forwards it with the
            /// message.
            /// </summary>
            FCmpShow1 = 0x80,
            FCmpShow2 = 0x100,
            FCmpShowCommon = 0x200,
            FCmpRCShape = 0x400,
            FCmpRCMargin = 0x800,
            FCmpColor1 = 0x1000,
            FCmpColor2 = 0x2000,
            FCmpColorCommon = 0x4000,
            FCmpFront = 0x8000,
            FCmpFirstPath = 0x10000,
            FCmpFirstSaveTime = 0x20000,
            FCmpFirstEditBy = 0x40000,
            FCmpSecondPath = 0x80000,
            FCmpSecondSaveTime = 0x100000,
            FCmpSecondEditBy = 0x200000,
            FCmpDiffIndex = 0x400000,
            FCmpDiffTotal = 0x800000,
            /// <summary>
            /// Set when HATCHCREATION or a mapped hatch variable changes while HatchCreation is 1,
            /// so the hatch editors are refreshed again at idle after the immediate send.
            /// </summary>
            HatchUpdate = 0x1000000,
            /// <summary>
            /// Set by TILEMODE, CVPORT and the point-cloud and PERSPECTIVE variables. At idle it
            /// only triggers Copy_MonitoringGrip.
            /// </summary>
            PointCloudExUpdate = 0x2000000,
            /// <summary>
            /// Set when MTEXTCREATION turns to 1. It follows the same two-step pattern as
            /// HatchUpdate.
            /// </summary>
            MtextUpdate = 0x4000000,
        };
        /// <summary>
        /// The underlying type is UInt32 because ActiveAllCC occupies the top bit, 0x80000000,
        /// which a signed int enum cannot declare as a positive literal. Values are cast to and
        /// from the uint exchanged with getCurDocObjsChangeControlFlag and
        /// setCurDocObjsChangeControlFlag, so the bit layout is shared with that host flag.
        /// Renumbering a member would change which message a host-set bit triggers.
        /// </summary>
        private enum UpdateFlags : UInt32
        {
            None = 0x0,
            LayerInfo_UpdateContent = 0x1,
            Color_Update = 0x2,
            LineWeight_Update = 0x4,
            LineType_Refresh = 0x8,
            TextStyle_Refresh = 0x10,
            DimStyle_Refresh = 0x20,
            /// <summary>
            /// This class's handlers never set this bit, so it can only arrive through the host
            /// flag that is OR'ed in at each idle pass.
            /// </summary>
            ObjectInPickfirstModified = 0x00000040,
            TextStyle_Update = 0x00000080,
            DimStyle_Update = 0x00000100,
            LayerInfo_UpdateCurSel = 0x00000200,
            LineType_Update = 0x00000400,
            LayerModelSwitch = 0x00000800,
            Color_ModelSwitch = 0x00001000,
            FontSize_Refresh = 0x00002000,
            LineWeight_UpdateDefault = 0x00004000,
            UpdateSysVarChangedButton = 0x00008000,
            VisualStyle_Update = 0x00010000,
            /// <summary>
            /// Set by MdiActiveDocument_ImpliedSelectionChanged after the static selection set has
            /// been replaced, so the editors refreshed at idle see the new selection.
            /// </summary>
            ImpliedSelChanged = 0x00020000,
            TableStyleInfo_Refresh = 0x00040000,
            MLeaderStyleInfo_Refresh = 0x00080000,
            UCSInfo_Initialize = 0x00100000,
            UCSInfo_Update = 0x00200000,
            ViewInfo_Initialize = 0x00400000,
            ViewInfo_Refresh = 0x00800000,
            ViewportInfo_Refresh = 0x01000000,
            CircSides_SetCircSides = 0x02000000,
            TableStyleInfo_Initialize = 0x04000000,
            MLeaderStyleInfo_Initialize = 0x08000000,
            LineWeight_LWUnitsChanged = 0x10000000,
            LineWeight_LWDisplayChanged = 0x20000000,

            Transparency_Update = 0x40000000,
            /// <summary>
            /// Checked before every other bit at idle. When set, it sends the full initialization
            /// batch and then discards all other pending m_updateFlags bits.
            /// </summary>
            ActiveAllCC = 0x80000000,
        };
        /// <summary>
        /// The returned set may be null, and it is disposed and replaced whenever the active
        /// document or its implied selection changes. Callers should read it when needed and not
        /// keep it.
        /// </summary>
        public static ZwSoft.ZwCAD.EditorInput.SelectionSet ImpliedSelection
        {
            get
            {
                return m_Selection;
            }
        }
        /// <summary>
        /// Returns the object created when the type is initialized. Nothing in this class replaces
        /// or fills it.
        /// </summary>
        public static ZwSoft.ZwCAD.EditorInput.SelectionSetUniformInfos ImpliedSelUniformInfos
        {
            get
            {
                return m_uniformInfos;
            }
        }
        /// <summary>
        /// The class owns this set: each replacement first disposes the previous value so the
        /// underlying selection resources are released before the new set from SelectImplied is
        /// stored.
        /// </summary>
        public static SelectionSet m_Selection = null;
        /// <summary>
        /// True only when the last selection read was non-null and held at least one object. The
        /// locked-object helpers return early when it is false.
        /// </summary>
        private static bool m_bIsObjectSelected = false;
        public static SelectionSetUniformInfos m_uniformInfos = new SelectionSetUniformInfos();
        /// <summary>
        /// Cleared by both CommandEnded and CommandCancelled. Together with m_bInLisp, it backs
        /// IsInCommand.
        /// </summary>
        private static bool m_bInCommand = false;
        /// <summary>
        /// Set by LispWillStart and cleared by LispEnded or LispCancelled.
        /// </summary>
        private static bool m_bInLisp = false;
        /// <summary>
        /// Drives a one-idle delay after commands. The first idle during a command sets it false.
        /// The first idle after the command sets it back to true and returns, so the full refresh
        /// runs on the idle after that.
        /// </summary>
        private static bool m_bIsCustomControlEnabled = true;

        #endregion
        /// <summary>
        /// The document whose events this instance is subscribed to. DocumentActivated replaces it,
        /// and DocumentToBeDestroyed resets it to null.
        /// </summary>
        public Document m_curDoc;
        /// <summary>
        /// False after construction, after SetNeedActivateAllCC and after the current document is
        /// destroyed. While false, the idle pass sends an initialization batch before any per-bit
        /// refresh.
        /// </summary>
        private bool m_bHasBeenInitialized;
        /// <summary>
        /// Pending bits from system variables, xref state and command results. Unlike
        /// m_updateFlags, it is never exchanged with the host.
        /// </summary>
        private SysVarUpdateFlags m_sysVarUpdate;
        /// <summary>
        /// Each idle pass ORs the host's flag into this field on top of bits set by the local
        /// handlers, then writes back whatever remains.
        /// </summary>
        private UpdateFlags m_updateFlags;   // 读取出来，不处理，传过去的。
        #region  加载 定义和释放注册函数
        /// <summary>
        /// Subscription happens in the constructor, so every instance created adds its own set of
        /// application handlers and processes each event separately.
        /// </summary>
        public ZwDocNet()
        {
            regCtxReactor();
        }
        /// <summary>
        /// Hooks the application-level events and queues AppPlusHide and RibbonTabHide. Queuing
        /// those makes the first full idle pass read ZWRIBBONTABHIDE even if it never changes. Any
        /// exception is swallowed, so an exception partway through leaves only the earlier handlers
        /// attached.
        /// </summary>
        public void regCtxReactor()
        {
            try
            {
                Application.SystemVariableChanged += new SystemVariableChangedEventHandler(ZcadApp_SystemVariableChanged);
                Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(this.DocumentManager_DocumentActivated);
                Application.DocumentManager.DocumentToBeDestroyed += new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDestroyed);
                Application.Idle += new EventHandler(ZcadApp_Idle);
                m_sysVarUpdate |= SysVarUpdateFlags.AppPlusHide;
                m_sysVarUpdate |= SysVarUpdateFlags.RibbonTabHide;
            }
            catch { }
        }
        /// <summary>
        /// Removing a newly created delegate works because delegate equality compares the target
        /// object and the method, not the delegate instance. Exceptions are swallowed as in
        /// regCtxReactor.
        /// </summary>
        public void unRegCtxReactor()
        {
            try
            {
                Application.SystemVariableChanged -= new SystemVariableChangedEventHandler(ZcadApp_SystemVariableChanged);
                Application.DocumentManager.DocumentActivated -= new DocumentCollectionEventHandler(this.DocumentManager_DocumentActivated);
                Application.DocumentManager.DocumentToBeDestroyed -= new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDestroyed);
                Application.Idle -= new EventHandler(ZcadApp_Idle);
            }
            catch { }
        }

        /// <summary>
        /// Attaches this instance's selection, command and lisp handlers to one document. It
        /// returns false only for a null document, or when neither the document nor the working
        /// database yields a database. The handlers stay attached even in that second case, because
        /// the database lookup comes after the subscriptions and its result is used only for the
        /// return value.
        /// </summary>
        public bool regDocReactor(Document curDoc)
        {
            if (null == curDoc)
                return false;
            curDoc.ImpliedSelectionChanged+=new EventHandler(this.MdiActiveDocument_ImpliedSelectionChanged);
            curDoc.CommandEnded += new CommandEventHandler(this.MdiActiveDocument_CommandEnded);
            curDoc.CommandCancelled += new CommandEventHandler(this.MdiActiveDocument_CommandCancelled);
            curDoc.CommandWillStart += new CommandEventHandler(this.MdiActiveDocument_CommandWillStart);
            curDoc.LispWillStart += new LispWillStartEventHandler(this.MdiActiveDocument_LispWillStart);
            curDoc.LispCancelled += new EventHandler(this.MdiActiveDocument_LispCancelled);
            curDoc.LispEnded += new EventHandler(this.MdiActiveDocument_LispEnded);
            // TryGetDatabase may give null, so the working database is the fallback for the
            // return-value test.
            Database db = curDoc.TryGetDatabase();
            if (null == db)
                db = HostApplicationServices.WorkingDatabase;
            if (null == db)
                return false;
            return true;
        }

        /// <summary>
        /// Mirrors regDocReactor with -= for every handler. It returns false for a null document,
        /// for a missing database, or when any removal throws; the exception is swallowed.
        /// </summary>
        public bool unRegDocReactor(Document curDoc)
        {
            if (null == curDoc)
                return false;
            bool bRet = false;
            try
            {
                curDoc.ImpliedSelectionChanged -= new EventHandler(this.MdiActiveDocument_ImpliedSelectionChanged);
                curDoc.CommandEnded -= new CommandEventHandler(this.MdiActiveDocument_CommandEnded);
                curDoc.CommandCancelled -= new CommandEventHandler(this.MdiActiveDocument_CommandCancelled);
                curDoc.CommandWillStart -= new CommandEventHandler(this.MdiActiveDocument_CommandWillStart);
                curDoc.LispWillStart -= new LispWillStartEventHandler(this.MdiActiveDocument_LispWillStart);
                curDoc.LispCancelled -= new EventHandler(this.MdiActiveDocument_LispCancelled);
                curDoc.LispEnded -= new EventHandler(this.MdiActiveDocument_LispEnded);
                Database db = curDoc.TryGetDatabase();
                if (null == db)
                    db = HostApplicationServices.WorkingDatabase;
                if (null == db)
                    return false;
                bRet = true;
            }
            catch (System.Exception)
            {
            }
            return bRet;
        }
        /// <summary>
        /// Only the current document matters here, unless it is the last document open. A closing
        /// document that is neither current nor the last one is ignored.
        /// </summary>
        private void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            if (false == this.IsDocValid(e.Document))
                return;
            // 这里 e是正在销毁的doc，已经不是acad.netdoc中的doc。
            if (e.Document != this.m_curDoc && Application.DocumentManager.Count > 1)
                return;
            // The reset below runs when the closing document is m_curDoc, or when it is the only
            // document left.
            unRegDocReactor(e.Document);
            // Passes the closing document's database to textSizeManger.Delete before the document
            // goes away, while its Database is still reachable.
            ZwTextStyleNet.textSizeManger.Delete(e.Document.Database);
            // 这里看起来不是多余的 可正在销毁的或许就是this.m_curDoc
            this.m_curDoc = null;
            // Cleared so that the next idle pass with pending bits, or the next activation,
            // resends the initialization messages.
            this.m_bHasBeenInitialized = false;
        }
        #endregion


        // 此处应该 是整个软件的中枢分发 应该在此处调用所有需要刷新的功能。
        // 这些功能往往和active层次，一些gripaction 操作，之前主要集中在
        // mdi_active_doc commandwillstart, 但是in idle中有一个不停的检测
        // 比较具有鲁棒性，但是浪费时间。频繁检测。
        private void ZcadApp_Idle(object sender, EventArgs e)
        {

            // This handler is the only consumer of both flag sets: the other handlers just set
            // bits, and this pass sends the messages and clears the bits it serviced. The order of
            // the blocks below is the order in which messages go out within one pass. The method
            // returns at once when there is no working database.
            if (null == CurDwg())  // 只有在没有一个图形打开情况下为空。下面这一块完全和sdi moudle 相关.
                return;

            // While the host reports an active command, only the host's creation-tab requests and
            // the FieldCompare front and colour bits are serviced. Every other pending bit waits
            // until a later idle pass outside the command.
            if (GetCommandStatus())   // 貌似指令第一次执行后 正好=1.
            {
                // The host keeps this request flag; resetting it after the three messages makes
                // each request produce exactly one round of messages.
                if (ZwSoft.ZwCAD.ApplicationServices.Utilities.GetNeedUpdateAssocArrayCreationTab())
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.RibbonManager_UpdateAssocArrayCreation, null, null);
                    m_MsgCenter.SendMessage(null, null, MsgType.DropMenuText_Service, null, null);
                    m_MsgCenter.SendMessage(null, null, MsgType.AssocArrayCreation_UpdateContent, null, null);
                    ZwSoft.ZwCAD.ApplicationServices.Utilities.SetNeedUpdateAssocArrayCreationTab(false);
                }
                // Because of the else-if, a host request takes this pass and HatchUpdate stays
                // set. For example, HATCHCREATION set to 1 queues HatchUpdate; if the host also
                // asks for the tab, this pass sends one HATCHEDIT message. The next command-time
                // pass without a host request sends both HATCHEDIT and HATCHEDITOR and then clears
                // HatchUpdate.
                if (ZwSoft.ZwCAD.ApplicationServices.Utilities.GetNeedUpdateHatchCreationTab())
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDIT_UpdateContent, null, null);
                    ZwSoft.ZwCAD.ApplicationServices.Utilities.SetNeedUpdateHatchCreationTab(false);
                }
                else if ((m_sysVarUpdate & SysVarUpdateFlags.HatchUpdate) != 0)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDIT_UpdateContent, "", null);
                    m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDITOR_UpdateContent, "", null);
                    m_sysVarUpdate &= ~SysVarUpdateFlags.HatchUpdate;
                }
                // The variable is read now rather than when it changed, so several changes between
                // idle passes produce one message with the latest value. A null value sends
                // nothing, but the bit is still cleared.
                if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpFront) != 0)
                {
                    object pvarChanged = Application.GetSystemVariable("FCMPFRONT");
                    if (pvarChanged != null)
                    {
                        m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetFrontFlag, pvarChanged, null);
                    }
                    m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpFront;
                }
                // The same three colour bits are also serviced in the non-command section further
                // down. Whichever pass reaches a bit first clears it, so its message goes out
                // once.
                if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpColor1) != 0)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetRowColor1Update, null, null);
                    m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpColor1;
                }
                if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpColor2) != 0)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetRowColor2Update, null, null);
                    m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpColor2;
                }
                if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpColorCommon) != 0)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetRowColorUpdate, null, null);
                    m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpColorCommon;
                }
                // Same structure as the hatch block above: a host request wins, and MtextUpdate is
                // handled on a later pass.
                if (ZwSoft.ZwCAD.ApplicationServices.Utilities.GetNeedUpdateMtextCreationTab())
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.MTEXTEDIT_UpdateContent, null, null);
                    m_MsgCenter.SendMessage(null, null, MsgType.MULTILINETEXTEDITOR_UpdateContent, "", null);
                    ZwSoft.ZwCAD.ApplicationServices.Utilities.SetNeedUpdateMtextCreationTab(false);
                }
                else if ((m_sysVarUpdate & SysVarUpdateFlags.MtextUpdate) != 0)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.MTEXTEDIT_UpdateContent, "", null);
                    m_MsgCenter.SendMessage(null, null, MsgType.MULTILINETEXTEDITOR_UpdateContent, "", null);
                    m_sysVarUpdate &= ~SysVarUpdateFlags.MtextUpdate;
                }
                // Sent on every idle pass during a command, with false. Outside a command, true is
                // sent instead.
                m_MsgCenter.SendMessage(null, null, MsgType.OnActivatePropertyWin, false, null);
                // The first command-time pass records the state change; the non-command path
                // relies on it to insert one quiet pass.
                if (m_bIsCustomControlEnabled)
                {
                    m_bIsCustomControlEnabled = false;
                }
                // This return is what keeps all other pending bits untouched while a command runs.
                return;
            }
            m_MsgCenter.SendMessage(null, null, MsgType.OnActivatePropertyWin, true, null);
            // Example: a command ends. Idle 1 sends OnActivatePropertyWin true, re-enables the
            // flag and returns. Idle 2 reaches RedoUndo_Idle and the flag processing below.
            if (false == m_bIsCustomControlEnabled)
            {
                m_bIsCustomControlEnabled = true;
                return;
            }
            // These calls run on every non-command pass after the quiet pass, whether or not any
            // bit is set.
            ZwRedoUndoNet.RedoUndo_Idle();
            m_MsgCenter.SendMessage(null, null, MsgType.AssocArrayCreation_UpdateContent, null, null);
            m_MsgCenter.SendMessage(null, null, MsgType.AccessBase_IsInBlockStatus, null, null);
            m_MsgCenter.SendMessage(null, null, MsgType.Camera_Update, null, null);
            // The host flag is read every pass and merged, so bits raised by the host and bits
            // raised by this class's handlers are serviced in the same pass. The raw value is kept
            // to decide at the end whether to write back.
            UpdateFlags currentObjsChangeFlags = (UpdateFlags)ZwSoft.ZwCAD.ApplicationServices.Utilities.getCurDocObjsChangeControlFlag();
            m_updateFlags |= currentObjsChangeFlags;
            // With nothing pending the pass ends here, even when m_bHasBeenInitialized is false.
            // The initialization batch therefore waits until some bit is set, which
            // SetNeedActivateAllCC ensures through ActiveAllCC.
            if ((uint)m_updateFlags == 0 && (int)m_sysVarUpdate == 0)   // 貌似这一部运行不到
                return;
            // The full batch below covers what the individual update bits would send. That is why
            // every m_updateFlags bit is dropped afterwards. m_sysVarUpdate is left untouched, so
            // its bits are serviced on the next pass.
            if ((m_updateFlags & UpdateFlags.ActiveAllCC) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.ConstructionLine_OnActive, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.LAYERSTATES_INITIALIZE, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.TableStyleControl_TableStyle_Update, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.MLeaderStyleControl_MLeaderStyle_Update, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.LineWeightControl_Initialize, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.Get_UCS_Infomation, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.ViewControl_SetViewInfo, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.GetViewportInformation, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.CircSides, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.Fillet_And_Chamfer_Active, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.CMN_TOOGLEBTN_SET_ID_1int, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDIT_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDITOR_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.MTEXTEDIT_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.MULTILINETEXTEDITOR_UpdateContent, null, null);
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.CWpfWorkRegion_ResizeWindow, null, null);

                // Discards every pending update bit, not just ActiveAllCC, including any that the
                // host flag contributed this pass.
                m_updateFlags = UpdateFlags.None;
                // The cleared value is written to the host only when the host had reported
                // something, so the host's bits are not merged in again on the next pass. When the
                // host flag was already zero, no call is made.
                if (currentObjsChangeFlags != m_updateFlags)
                {
                    ZwSoft.ZwCAD.ApplicationServices.Utilities.setCurDocObjsChangeControlFlag((uint)m_updateFlags);
                }
                m_MsgCenter.SendMessage(null, null, MsgType.Copy_MonitoringGrip, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.CopyScale_MonitoringGrip, null, null);
                // Marks initialization done so the separate initialization branch below does not
                // repeat the same messages.
                m_bHasBeenInitialized = true;
                return;
            }
            // Reached when initialization is pending but ActiveAllCC is not set, for example after
            // DocumentToBeDestroyed cleared the flag and some other bit arrived. It returns
            // without clearing m_updateFlags or writing to the host, so the pending bits are
            // serviced on the next pass.
            if (false == m_bHasBeenInitialized)  // 这里好像不太容易运行到
            {
                m_MsgCenter.SendMessage(null, null, MsgType.ConstructionLine_OnActive, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.LAYERSTATES_INITIALIZE, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.TableStyleControl_TableStyle_Update, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.MLeaderStyleControl_MLeaderStyle_Update, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.LineWeightControl_Initialize, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.Get_UCS_Infomation, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.ViewControl_SetViewInfo, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.GetViewportInformation, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.CircSides, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.Fillet_And_Chamfer_Active, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.CMN_TOOGLEBTN_SET_ID_1int, null, null);
                m_bHasBeenInitialized = true;
                m_MsgCenter.SendMessage(null, null, MsgType.Copy_MonitoringGrip, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.CopyScale_MonitoringGrip, null, null);
                return;
            }
            // Set by MdiActiveDocument_ImpliedSelectionChanged. Every selection-dependent editor
            // is refreshed here, after the static selection set has already been replaced.
            if ((m_updateFlags & UpdateFlags.ImpliedSelChanged) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.BACKGROUNDMASK_SERVICE, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.TableStyleControl_TableStyle_Refresh, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.MLeaderStyleControl_MLeaderStyle_Refresh, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDIT_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDITOR_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.AssocArrayEdit_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.Attsync_Sel_Update, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.Copy_MonitoringGrip, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.TableEdit_Deal, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.BlockEditing_ContentUpdate, null, null);    // 其实这个不和选择相关，应该和文档的操作相关。
                m_MsgCenter.SendMessage(null, null, MsgType.MTEXTEDIT_Service, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.CopyScale_MonitoringGrip, null, null);
                m_updateFlags &= ~UpdateFlags.ImpliedSelChanged;
            }
            // Set by CVPORT and LAYEROVERRIDEHIGHLIGHT. It also asks the work region to resize, as
            // the ActiveAllCC batch does.
            if ((m_updateFlags & UpdateFlags.LayerInfo_UpdateContent) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.CreateNewLayerTip_UpdateTips, null, null);
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.CWpfWorkRegion_ResizeWindow, null, null);
                m_updateFlags &= ~UpdateFlags.LayerInfo_UpdateContent;
            }
            // CLAYER and CECOLOR both lead here, so changing the current layer also refreshes the
            // colour control.
            if ((m_updateFlags & UpdateFlags.Color_Update) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.ColorControl_UpdateAll, null, null);
                m_updateFlags &= ~UpdateFlags.Color_Update;
            }
            if ((m_updateFlags & UpdateFlags.LineWeight_Update) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.LineWeightControl_Update, null, null);
                m_updateFlags &= ~UpdateFlags.LineWeight_Update;
            }

            // LineType_Refresh, TextStyle_Refresh and DimStyle_Refresh are never set by this
            // class, so these three blocks only run for bits that come from the host flag.
            if ((m_updateFlags & UpdateFlags.LineType_Refresh) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.LineTypeControl_Refresh, null, null);
                m_updateFlags &= ~UpdateFlags.LineType_Refresh;
            }
            if ((m_updateFlags & UpdateFlags.TextStyle_Refresh) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.TextStyleControl_Refresh, null, null);
                m_updateFlags &= ~UpdateFlags.TextStyle_Refresh;
            }
            if ((m_updateFlags & UpdateFlags.DimStyle_Refresh) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.DimStyleControl_Refresh, null, null);
                m_updateFlags &= ~UpdateFlags.DimStyle_Refresh;
            }
            // Only the host flag can raise this bit. It refreshes largely the same set of editors
            // as a selection change, plus the layer control and text drop menus.
            if ((m_updateFlags & UpdateFlags.ObjectInPickfirstModified) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.LayersControl_ObjectModified, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.DropMenuText_Service, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.DropMenuText_SetLeaderItem, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDIT_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDITOR_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.AssocArrayEdit_UpdateContent, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.Attsync_Sel_Update, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.Copy_MonitoringGrip, null, null);
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.TableEdit_Deal, null, null);
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.FillGrip_Service, null, null);
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.Fillet_And_Chamfer_Object_Service, null, null);
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.BlockEditing_ContentUpdate, null, null);
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.MTEXTEDIT_Service, null, null);
                m_MsgCenter.SendMessage(null, null, MsgType.CopyScale_MonitoringGrip, null, null);
                m_updateFlags &= ~UpdateFlags.ObjectInPickfirstModified;
            }

            // Raised by TEXTSTYLE. It is distinct from TextStyle_Refresh above, which comes only
            // from the host.
            if ((m_updateFlags & UpdateFlags.TextStyle_Update) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.MTEXTEDIT_UpdateTextStyle, null, null);
                m_updateFlags &= ~UpdateFlags.TextStyle_Update;
            }
            // Raised by DIMSTYLE.
            if ((m_updateFlags & UpdateFlags.DimStyle_Update) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.GetDimBlankContent, null, null);
                m_updateFlags &= ~UpdateFlags.DimStyle_Update;
            }
            // Raised by TILEMODE and CVPORT, by the end or cancellation of 3DORBIT and 3DCORBIT,
            // by the end of SHADEMODE, and by the undo and redo commands.
            if ((m_updateFlags & UpdateFlags.VisualStyle_Update) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.LayerCtrl_Select_ViewportVisual, null, null);
                m_updateFlags &= ~UpdateFlags.VisualStyle_Update;
            }
            // UCSInfo_Initialize comes only from the host flag. UCSInfo_Update, handled next, is
            // raised locally by TILEMODE, CVPORT, UCSNAME and the undo and redo commands, and
            // sends the grip variant of the message.
            if ((m_updateFlags & UpdateFlags.UCSInfo_Initialize) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.Get_UCS_Infomation, null, null);
                m_updateFlags &= ~UpdateFlags.UCSInfo_Initialize;
            }
            if ((m_updateFlags & UpdateFlags.UCSInfo_Update) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.Get_UCS_Infomation_Grip, null, null);
                m_updateFlags &= ~UpdateFlags.UCSInfo_Update;
            }
            // ViewInfo_Initialize comes only from the host flag. ViewInfo_Refresh, handled next,
            // is raised by TILEMODE and CVPORT.
            if ((m_updateFlags & UpdateFlags.ViewInfo_Initialize) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.ViewControl_SetViewInfo, null, null);
                m_updateFlags &= ~UpdateFlags.ViewInfo_Initialize;
            }
            if ((m_updateFlags & UpdateFlags.ViewInfo_Refresh) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.ViewControl_View_Refresh, null, null);
                m_updateFlags &= ~UpdateFlags.ViewInfo_Refresh;
            }
            // Raised by CVPORT and FACETRES, and at the end of VIEWRES and of the undo and redo
            // commands.
            if ((m_updateFlags & UpdateFlags.CircSides_SetCircSides) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.CircSides, null, null);
                m_updateFlags &= ~UpdateFlags.CircSides_SetCircSides;
            }

            // Raised by CLAYER and TILEMODE, so the layer drop-down shows the current layer after
            // a space switch.
            if ((m_updateFlags & UpdateFlags.LayerInfo_UpdateCurSel) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.LayersControl_Initialize_CurLayer, null, null);
                m_updateFlags &= ~UpdateFlags.LayerInfo_UpdateCurSel;
            }
            if ((m_updateFlags & UpdateFlags.LineType_Update) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.LineTypeControl_Update, null, null);
                m_updateFlags &= ~UpdateFlags.LineType_Update;
            }
            // Only TILEMODE raises this and Color_ModelSwitch, which refresh layer states and the
            // colour control after a model/paper switch.
            if ((m_updateFlags & UpdateFlags.LayerModelSwitch) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.LAYERSTATES_INITIALIZE, null, null);
                m_updateFlags &= ~UpdateFlags.LayerModelSwitch;
            }
            if ((m_updateFlags & UpdateFlags.Color_ModelSwitch) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.ColorControl_Update, null, null);
                m_updateFlags &= ~UpdateFlags.Color_ModelSwitch;
            }

            if ((m_updateFlags & UpdateFlags.LineWeight_UpdateDefault) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.LineWeightControl_UpdateDefaultText, null, null);
                m_updateFlags &= ~UpdateFlags.LineWeight_UpdateDefault;
            }
            // CTABLESTYLE raises the Refresh bit. TableStyleInfo_Initialize, two blocks down, is
            // never set locally and comes only from the host.
            if ((m_updateFlags & UpdateFlags.TableStyleInfo_Refresh) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.TableStyleControl_TableStyle_Refresh, null, null);
                m_updateFlags &= ~UpdateFlags.TableStyleInfo_Refresh;
            }
            if ((m_updateFlags & UpdateFlags.ViewportInfo_Refresh) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.GetViewportInformation, null, null);
                m_updateFlags &= ~UpdateFlags.ViewportInfo_Refresh;
            }
            if ((m_updateFlags & UpdateFlags.TableStyleInfo_Initialize) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.TableStyleControl_TableStyle_Update, null, null);
                m_updateFlags &= ~UpdateFlags.TableStyleInfo_Initialize;
            }
            if ((m_updateFlags & UpdateFlags.MLeaderStyleInfo_Initialize) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.MLeaderStyleControl_MLeaderStyle_Update, null, null);
                m_updateFlags &= ~UpdateFlags.MLeaderStyleInfo_Initialize;
            }
            if ((m_updateFlags & UpdateFlags.FontSize_Refresh) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.InputTextSizeControl_DefaulText_Update, null, null);
                m_updateFlags &= ~UpdateFlags.FontSize_Refresh;
            }
            if ((m_updateFlags & UpdateFlags.MLeaderStyleInfo_Refresh) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.MLeaderStyleControl_MLeaderStyle_Refresh, null, null);
                m_updateFlags &= ~UpdateFlags.MLeaderStyleInfo_Refresh;
            }

            if ((m_updateFlags & UpdateFlags.LineWeight_LWUnitsChanged) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.LineWeightControl_LWUnitsChanged, null, null);
                m_updateFlags &= ~UpdateFlags.LineWeight_LWUnitsChanged;
            }
            if ((m_updateFlags & UpdateFlags.LineWeight_LWDisplayChanged) != 0)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.LineWeightControl_LWDisplayChanged, null, null);
                m_updateFlags &= ~UpdateFlags.LineWeight_LWDisplayChanged;
            }
            if ((m_updateFlags & UpdateFlags.Transparency_Update) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.TRANSPARENCYCONTROLMANAGER_UPDATE, null, null);
                m_updateFlags &= ~UpdateFlags.Transparency_Update;
            }
            // The value is read when the bit is serviced and forwarded with the toggle-button id,
            // so the button state follows the latest FIELDEVAL value.
            if ((m_sysVarUpdate & SysVarUpdateFlags.FieldDispUpdate) != 0)
            {
                object vCurSel = Application.GetSystemVariable("FIELDEVAL");
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.CMN_TOOGLEBTN_SET_ID_1int, vCurSel, "ID_FieldUpdate");
                m_sysVarUpdate &= ~SysVarUpdateFlags.FieldDispUpdate;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.AttModeUpdate) != 0)
            {
                object vCurSel = Application.GetSystemVariable("ATTMODE");
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.CMN_TOOGLEBTN_SET_ID_1int, vCurSel, "ID_Attdisp");
                m_sysVarUpdate &= ~SysVarUpdateFlags.AttModeUpdate;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.UCSIconUpdate) != 0)
            {
                object vCurSel = Application.GetSystemVariable("UCSICON");
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.CMN_TOOGLEBTN_SET_ID_1int, vCurSel, "ID_UCSIcon");
                m_sysVarUpdate &= ~SysVarUpdateFlags.UCSIconUpdate;
            }

            // The value is unboxed straight to Int16, so it must arrive boxed as a 16-bit integer.
            // A value of 1 sends 1, and any other value sends 0.
            if ((m_sysVarUpdate & SysVarUpdateFlags.RibbonTabHide) != 0)
            {
                {
                    Int16 iNeedHideRibbonTabFlag = (Int16)Application.GetSystemVariable("ZWRIBBONTABHIDE");
                    if (iNeedHideRibbonTabFlag == 1)
                        m_MsgCenter.SendMessage(null, null, MsgType.RibbonManager_HideView, 1, null);
                    else
                        m_MsgCenter.SendMessage(null, null, MsgType.RibbonManager_HideView, 0, null);
                }

                m_sysVarUpdate &= ~SysVarUpdateFlags.RibbonTabHide;
            }
            // Also queued by SetNeedActivateAllCC on every activation. The selection saved in
            // ZwNetBase.m_XrefSel is restored only when the active drawing's file name equals
            // ZwNetBase.m_XrefFilename. It is then disposed and cleared so the restore happens at
            // most once; the bit is cleared whether or not it matched.
            if ((m_sysVarUpdate & SysVarUpdateFlags.XrefEdit) != 0)
            {
                Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                if (ZwNetBase.m_XrefFilename == doc.Database.Filename && null != ZwNetBase.m_XrefSel)
                {
                    doc.Editor.SetImpliedSelection(ZwNetBase.m_XrefSel);
                    ZwNetBase.m_XrefSel.Dispose();
                    ZwNetBase.m_XrefSel = null;
                }
                m_sysVarUpdate &= ~SysVarUpdateFlags.XrefEdit;
            }
            // Queued when REFEDIT ends with a saved selection present. The saved set is discarded
            // without being restored, and the reference-edit label is notified.
            if ((m_sysVarUpdate & SysVarUpdateFlags.XrefEditOn) != 0)
            {
                if (null != ZwNetBase.m_XrefSel)
                {
                    ZwNetBase.m_XrefSel.Dispose();
                    ZwNetBase.m_XrefSel = null;
                }
                m_MsgCenter.SendMessage(null, null, MsgType.RefEditLabel_OnActive, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.XrefEditOn;
            }
            // The FieldCompare show and shape blocks read their variable at service time and skip
            // the send when it is null, but always clear their bit.
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpShow1) != 0)
            {
                object pvarChanged = Application.GetSystemVariable("FCMPSHOW1");
                if (pvarChanged != null)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_HideFileRow1, pvarChanged, null);
                }
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpShow1;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpShow2) != 0)
            {
                object pvarChanged = Application.GetSystemVariable("FCMPSHOW2");
                if (pvarChanged != null)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_HideFileRow2, pvarChanged, null);
                }
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpShow2;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpShowCommon) != 0)
            {
                object pvarChanged = Application.GetSystemVariable("FCMPSHOWCOMMON");
                if (pvarChanged != null)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_HideFileRow3, pvarChanged, null);
                }
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpShowCommon;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpRCShape) != 0)
            {
                object pvarChanged = Application.GetSystemVariable("FCMPRCSHAPE");
                if (pvarChanged != null)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetRcItemShapeFlag, pvarChanged, null);
                }
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpRCShape;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpRCMargin) != 0)
            {
                object pvarChanged = Application.GetSystemVariable("FCMPRCMARGIN");
                if (pvarChanged != null)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetRcMarginValue, pvarChanged, null);
                }
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpRCMargin;
            }
            // These colour and front blocks duplicate the command-time handling above, so a bit
            // set during a command is sent there and found already clear here.
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpColor1) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetRowColor1Update, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpColor1;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpColor2) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetRowColor2Update, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpColor2;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpColorCommon) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetRowColorUpdate, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpColorCommon;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpFront) != 0)
            {
                object pvarChanged = Application.GetSystemVariable("FCMPFRONT");
                if (pvarChanged != null)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetFrontFlag, pvarChanged, null);
                }
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpFront;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpFirstPath) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetFirstPathUpdate, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpFirstPath;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpFirstSaveTime) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetFirstSaveTimeUpdate, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpFirstSaveTime;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpFirstEditBy) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetFirstEditByUpdate, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpFirstEditBy;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpSecondPath) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetSecondPathUpdate, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpSecondPath;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpSecondSaveTime) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetSecondFileSaveTimeUpdate, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpSecondSaveTime;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpSecondEditBy) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetSecondEditByUpdate, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpSecondEditBy;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpDiffIndex) != 0)
            {
                object pvarChanged = Application.GetSystemVariable("FCMPDIFFINDEX");
                if (pvarChanged != null)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetIndexUpdate, pvarChanged, null);
                }
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpDiffIndex;
            }
            if ((m_sysVarUpdate & SysVarUpdateFlags.FCmpDiffTotal) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.FieldCompare_SetDiffCountUpdate, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.FCmpDiffTotal;
            }
            // Raised by TILEMODE, CVPORT, the point-cloud variables and PERSPECTIVE. It only
            // re-sends the copy grip monitor message.
            if ((m_sysVarUpdate & SysVarUpdateFlags.PointCloudExUpdate) != 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.Copy_MonitoringGrip, null, null);
                m_sysVarUpdate &= ~SysVarUpdateFlags.PointCloudExUpdate;
            }
            // Reports the bits still pending back to the host when they differ from what was read.
            // Example: the host reported Color_Update (0x2), which was serviced, leaving 0; 0
            // differs from 0x2, so 0 is written back. Any unserviced bit is written back as well
            // and is read in again on the next pass.
            if (currentObjsChangeFlags != m_updateFlags)
            {
                ZwSoft.ZwCAD.ApplicationServices.Utilities.setCurDocObjsChangeControlFlag((uint)m_updateFlags);
            }
        }

        /// <summary>
        /// Maps a changed variable to pending bits, or for a few names sends a message at once. The
        /// first matching name returns, so each event affects one group. Unchanged events, events
        /// with no working database, and DOCUMENTSTATUS are ignored.
        /// </summary>
        private void ZcadApp_SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            if (false == e.Changed)   // Set false.
                return;

            // If No doc Actived, don't do anything.
            if (null == CurDwg())  // 只有在没有一个图形打开情况下为空。下面这一块完全和sdi moudle 相关.
                return;
            if (string.Compare(e.Name, "DOCUMENTSTATUS", true) == 0)  // 只有打开没有修改状态会发生变化。
                return;

            // One change of the current layer queues five refreshes, so the layer, colour,
            // linetype, lineweight and transparency controls are all updated on the same idle
            // pass.
            if (string.Compare(e.Name, "CLAYER", true) == 0)    // 当前层变化 layer 001 和 0 换
            {
                m_updateFlags |= UpdateFlags.LayerInfo_UpdateCurSel;
                m_updateFlags |= UpdateFlags.Color_Update;
                m_updateFlags |= UpdateFlags.LineType_Update;
                m_updateFlags |= UpdateFlags.LineWeight_Update;
                m_updateFlags |= UpdateFlags.Transparency_Update;
                return;
            }
            // A space switch touches layers, colour, visual style, UCS, view and viewport state,
            // so seven update bits and the point-cloud bit are queued together.
            if (string.Compare(e.Name, "TILEMODE", true) == 0)  // 此状态是从当前是否有选择集选中的对象。当前space的更改，显然要影响到选择集的变化。
            {
                m_updateFlags |= UpdateFlags.LayerModelSwitch;
                m_updateFlags |= UpdateFlags.LayerInfo_UpdateCurSel;
                m_updateFlags |= UpdateFlags.Color_ModelSwitch;
                m_updateFlags |= UpdateFlags.VisualStyle_Update;
                m_updateFlags |= UpdateFlags.UCSInfo_Update;
                m_updateFlags |= UpdateFlags.ViewInfo_Refresh;
                m_updateFlags |= UpdateFlags.ViewportInfo_Refresh;
                m_sysVarUpdate |= SysVarUpdateFlags.PointCloudExUpdate;
                return;
            }
            // Switching the active viewport queues layer content, visual style, UCS, view and
            // circle-sides refreshes, but not the layer-switch or colour bits that TILEMODE
            // queues.
            if (string.Compare(e.Name, "CVPORT", true) == 0)  // 只有在paper space模式下才起作用。
            {
                m_updateFlags |= UpdateFlags.LayerInfo_UpdateContent;
                m_updateFlags |= UpdateFlags.VisualStyle_Update;
                m_updateFlags |= UpdateFlags.UCSInfo_Update;
                m_updateFlags |= UpdateFlags.ViewInfo_Refresh;
                m_updateFlags |= UpdateFlags.CircSides_SetCircSides;
                m_sysVarUpdate |= SysVarUpdateFlags.PointCloudExUpdate;
                return;
            }
            if (string.Compare(e.Name, "CECOLOR", true) == 0)
            {
                m_updateFlags |= UpdateFlags.Color_Update;
                return;
            }
            if (string.Compare(e.Name, "CELTYPE", true) == 0)   // 没有动态变化。
            {
                m_updateFlags |= UpdateFlags.LineType_Update;
                return;
            }
            if (string.Compare(e.Name, "TEXTSIZE", true) == 0)
            {
                m_updateFlags |= UpdateFlags.FontSize_Refresh;
                return;
            }
            if (string.Compare(e.Name, "TEXTSTYLE", true) == 0)
            {
                m_updateFlags |= UpdateFlags.TextStyle_Update;
                return;
            }
            if (string.Compare(e.Name, "DIMSTYLE", true) == 0)
            {
                m_updateFlags |= UpdateFlags.DimStyle_Update;
                return;
            }
            if (string.Compare(e.Name, "CELWEIGHT", true) == 0)  // 没有动态变化。
            {
                m_updateFlags |= UpdateFlags.LineWeight_Update;
                return;
            }
            if (string.Compare(e.Name, "LWDEFAULT", true) == 0)  // 没有动态变化。
            {
                m_updateFlags |= UpdateFlags.LineWeight_UpdateDefault;
                return;
            }
            if (string.Compare(e.Name.ToUpper(), "CTABLESTYLE") == 0)
            {
                m_updateFlags |= UpdateFlags.TableStyleInfo_Refresh;
                return;
            }
            if (string.Compare(e.Name.ToUpper(), "CMLEADERSTYLE") == 0)
            {
                m_updateFlags |= UpdateFlags.MLeaderStyleInfo_Refresh;
                return;
            }
            if (string.Compare(e.Name.ToUpper(), "UCSNAME") == 0)
            {
                m_updateFlags |= UpdateFlags.UCSInfo_Update;
                return;
            }
            if (string.Compare(e.Name, "LWUNITS", true) == 0)
            {
                m_updateFlags |= UpdateFlags.LineWeight_LWUnitsChanged;
                return;
            }
            if (string.Compare(e.Name.ToUpper(), "FACETRES", true) == 0)
            {
                m_updateFlags |= UpdateFlags.CircSides_SetCircSides;
                return;
            }
            // HATCHCREATION sends the hatch editor messages immediately and also queues
            // HatchUpdate for a second refresh at idle. A value other than 1 returns without doing
            // anything.
            if (string.Compare(e.Name.ToUpper(), "HATCHCREATION", true) == 0)
            {
                if (Convert.ToInt16(GetSysVar("HatchCreation")) == 1)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDIT_UpdateContent, "", null);
                    m_MsgCenter.SendMessage(null, null, MsgType.HATCHEDITOR_UpdateContent, "", null);
                    m_sysVarUpdate |= SysVarUpdateFlags.HatchUpdate;
                }
                return;
            }
            else if (GetCommandStatus() && ZwWpfHelp.G_ZwHatchSysvarsMap.ContainsKey(e.Name.ToUpper()))
            {
                // Reached only for names in G_ZwHatchSysvarsMap while the host reports an active
                // command. The map entry is marked true and HatchUpdate is queued only when
                // HatchCreation is 1. Names not in the map, or changes outside a command, fall
                // through to the checks below.
                if (Convert.ToInt16(GetSysVar("HatchCreation")) == 1)
                {
                    ZwWpfHelp.G_ZwHatchSysvarsMap[e.Name.ToUpper()] = true;
                    m_sysVarUpdate |= SysVarUpdateFlags.HatchUpdate;
                }
                return;
            }
            // The three point-cloud variables and PERSPECTIVE share one bit because they lead to
            // the same idle message.
            if (string.Compare(e.Name.ToUpper(), "POINTCLOUDPOINTSIZE", true) == 0
                || string.Compare(e.Name.ToUpper(), "POINTCLOUDLOD", true) == 0
                || string.Compare(e.Name.ToUpper(), "PERSPECTIVE", true) == 0
                || string.Compare(e.Name.ToUpper(), "POINTCLOUDBOUNDARY", true) == 0
                 )
            {
                m_sysVarUpdate |= SysVarUpdateFlags.PointCloudExUpdate;
                return;
            }
            // 开启mtextcreation的时候cecolor等系统变量会改变，所以把这些放在mtextcreation后边，mtextcreation为0时不执行
            // 因为et会执行单图层execute，造成图层状态改变命令被执行的情况
            if (string.Compare(e.Name.ToUpper(), "MTEXTCREATION", true) == 0)
            {
                // As with HATCHCREATION, a value of 1 causes an immediate send plus a queued
                // MtextUpdate for the idle pass.
                if (Convert.ToInt16(GetSysVar("MtextCreation")) == 1)
                {
                    m_MsgCenter.SendMessage(null, null, MsgType.MTEXTEDIT_UpdateContent, "", null);
                    m_MsgCenter.SendMessage(null, null, MsgType.MULTILINETEXTEDITOR_UpdateContent, "", null);
                    m_sysVarUpdate |= SysVarUpdateFlags.MtextUpdate;
                }
                return;
            }
            // FIELDEVAL, ATTMODE and UCSICON each queue a bit whose idle block reads the current
            // value and forwards it to a ribbon toggle button.
            if (string.Compare(e.Name.ToUpper(), "FIELDEVAL", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FieldDispUpdate;
                return;
            }
            if (string.Compare(e.Name.ToUpper(), "ATTMODE", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.AttModeUpdate;
                return;
            }
            if (string.Compare(e.Name.ToUpper(), "UCSICON", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.UCSIconUpdate;
                return;
            }

            // LWDISPLAY changes are also covered by the end of any SETVAR command, which queues
            // the same bit.
            if (string.Compare(e.Name, "LWDISPLAY", true) == 0)
            {
                m_updateFlags |= UpdateFlags.LineWeight_LWDisplayChanged;
                return;
            }
            if (string.Compare(e.Name, "ZWAPPPLUSHIDE", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.AppPlusHide;
                return;
            }
            // ZWRIBBONTABHIDE queues the bit that makes the idle pass re-read the variable and
            // show or hide the ribbon view.
            if (string.Compare(e.Name, "ZWRIBBONTABHIDE", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.RibbonTabHide;
                return;
            }
            // Each FieldCompare variable maps to exactly one bit, and the idle pass decides
            // whether to forward its current value.
            if (string.Compare(e.Name, "FCMPSHOW1", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpShow1;
                return;
            }
            if (string.Compare(e.Name, "FCMPSHOW2", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpShow2;
                return;
            }
            if (string.Compare(e.Name, "FCMPSHOWCOMMON", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpShowCommon;
                return;
            }
            if (string.Compare(e.Name, "FCMPRCSHAPE", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpRCShape;
                return;
            }
            if (string.Compare(e.Name, "FCMPRCMARGIN", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpRCMargin;
                return;
            }
            if (string.Compare(e.Name, "FCMPCOLOR1", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpColor1;
                return;
            }
            if (string.Compare(e.Name, "FCMPCOLOR2", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpColor2;
                return;
            }
            if (string.Compare(e.Name, "FCMPCOLORCOMMON", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpColorCommon;
                return;
            }
            if (string.Compare(e.Name, "FCMPFRONT", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpFront;
                return;
            }
            if (string.Compare(e.Name, "FCMPFIRSTPATH", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpFirstPath;
                return;
            }
            if (string.Compare(e.Name, "FCMPFIRSTSAVETIME", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpFirstSaveTime;
                return;
            }
            if (string.Compare(e.Name, "FCMPFIRSTEDITBY", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpFirstEditBy;
                return;
            }
            if (string.Compare(e.Name, "FCMPSECONDPATH", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpSecondPath;
                return;
            }
            if (string.Compare(e.Name, "FCMPSECONDSAVETIME", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpSecondSaveTime;
                return;
            }
            if (string.Compare(e.Name, "FCMPSECONDEDITBY", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpSecondEditBy;
                return;
            }
            if (string.Compare(e.Name, "FCMPDIFFINDEX", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpDiffIndex;
                return;
            }
            if (string.Compare(e.Name, "FCMPDIFFTOTAL", true) == 0)
            {
                m_sysVarUpdate |= SysVarUpdateFlags.FCmpDiffTotal;
                return;
            }
            // LAYEROVERRIDEHIGHLIGHT reuses the layer-content refresh that CVPORT also queues.
            if (string.Compare(e.Name, "LAYEROVERRIDEHIGHLIGHT", true) == 0)
            {
                m_updateFlags |= UpdateFlags.LayerInfo_UpdateContent;
                return;
            }
            // CETRANSPARENCY queues the same transparency refresh that CLAYER queues.
            if (string.Compare(e.Name, "CETRANSPARENCY", true) == 0)
            {
                m_updateFlags |= UpdateFlags.Transparency_Update;
                return;
            }
            // The tooltip variables are not deferred: the message is sent during the change event
            // itself.
            if (string.Compare(e.Name, "TOOLTIPS", true) == 0 || string.Compare(e.Name, "TOOLTIPSHOWDELAY", true) == 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.Office2007_SetTooltipsProperty, null, null);
                return;
            }
            // Sent immediately, like the tooltip case.
            if (string.Compare(e.Name, "CLICKAPPBTN", true) == 0)
            {
                m_MsgCenter.SendMessage(null, null, MsgType.BackgroundMaskControl_IsAppBtnClick, null, null);
                return;
            }

            // The name is compared ignoring case, like the other names; unlike most sends, this
            // one passes this as the sender.
            if (string.Compare(e.Name, "HideRibbonCollapsedBtn", true) == 0)
            {
                m_MsgCenter.SendMessage(this, null, MsgType.RibbonManager_ActiveCollapsedBtnEvent, null, null);
                return;
            }
            // Changing associativity refreshes the associative-array creation tab immediately, in
            // addition to the unconditional refresh on each non-command idle pass.
            if (string.Compare(e.Name, "ARRAYASSOCIATIVITY", true) == 0)
            {
                m_MsgCenter.SendMessage(this, null, MsgType.AssocArrayCreation_UpdateContent, null, null);
                return;
            }
        }
        /// <summary>
        /// Tests membership by reference in the live document collection, so a document that has
        /// already been closed, or null, is reported as invalid before its events are touched.
        /// </summary>
        private bool IsDocValid(Document doc)
        {
            if (null == doc)
                return false;
            foreach (Document _doc in Application.DocumentManager)
            {
                if (doc == _doc)
                    return true;
            }
            return false;
        }
        // 这一块要添加来响应最开始应用程序的激活
        private void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            // Re-targets the per-document handlers when a different document becomes active, then
            // queues a full refresh.
            if (null == CurDwg())  // 只有在没有一个图形打开情况下为空。下面这一块完全和sdi moudle 相关.
                return;
            // Ignores events for any document other than the MDI active one, and repeated
            // activations of the document already held.
            Document doc = e.Document;
            // 这个貌似发生在 只打开了一个文档 然后关闭它。
            // 之后这个willbedestested会清空m_curdoc.
            if (null == doc || doc != Application.DocumentManager.MdiActiveDocument)
                return;
            if (doc == m_curDoc)  // Only respond once. thismaybe not second time.
                return;
            // 这里和cadms无关 是为属性窗口。
            if (Application.DocumentManager.Count == 1)
            {
                // Layer-state data is cleaned only when exactly one document is open, before the
                // new document's state is loaded.
                m_MsgCenter.SendMessage(null, null, MsgType.LAYERSTATES_CLEAN, null, null);
            }
            // The old document is unsubscribed only while it is still in the collection, so a
            // destroyed document is not touched.
            if (IsDocValid(m_curDoc))
            {
                unRegDocReactor(m_curDoc);
            }
            // 这里提前
            m_curDoc = doc;
            // The return value of regDocReactor is not checked; the handlers are attached whenever
            // the document is non-null.
            regDocReactor(m_curDoc);
            // 这里也得提前 因为后边的命令需要这个selectionset
            if (null != m_Selection)
            {
                // The previous set is disposed before the new document's selection is read,
                // because later commands use ImpliedSelection and it must belong to the active
                // document.
                m_Selection.Dispose();
                m_Selection = null;
            }
            // A null result is tolerated; it simply makes IsObjectSelected false.
            m_Selection = m_curDoc.Editor.SelectImplied().Value;
            if (null != m_Selection && m_Selection.Count > 0)
            {
                m_bIsObjectSelected = true;
            }
            else
            {
                m_bIsObjectSelected = false;
            }
            // Queues ActiveAllCC and XrefEdit and marks the instance uninitialized, so the next
            // non-command idle pass sends the full batch.
            SetNeedActivateAllCC();
        }

        /// <summary>
        /// The lisp handlers only maintain m_bInLisp for IsInCommand. No refresh bits are queued.
        /// </summary>
        private void MdiActiveDocument_LispEnded(object sender, EventArgs e)
        {
            m_bInLisp = false;
        }


        private void MdiActiveDocument_LispCancelled(object sender, EventArgs e)
        {
            m_bInLisp = false;
        }
        private void MdiActiveDocument_LispWillStart(object sender, LispWillStartEventArgs e)
        {
            m_bInLisp = true;
        }

        /// <summary>
        /// Only marks the command as started. All refresh work is left to the end and cancel
        /// handlers and to idle.
        /// </summary>
        private void MdiActiveDocument_CommandWillStart(object sender, CommandEventArgs e)
        {
            m_bInCommand = true;
        }

        /// <summary>
        /// Cancelling an orbit still queues a visual-style refresh, since the visual style can
        /// change during the orbit.
        /// </summary>
        private void MdiActiveDocument_CommandCancelled(object sender, CommandEventArgs e)
        {
            m_bInCommand = false;
            if (string.Compare(e.GlobalCommandName, "3DORBIT", true) == 0
                || string.Compare(e.GlobalCommandName, "3DCORBIT", true) == 0
                )
            {
                m_updateFlags |= UpdateFlags.VisualStyle_Update;
            }
        }
        /// <summary>
        /// Clears the in-command flag, then queues refreshes for specific global command names. The
        /// checks are independent, so one command name could match several of them.
        /// </summary>
        private void MdiActiveDocument_CommandEnded(object sender, CommandEventArgs e)
        {
            m_bInCommand = false;
            if (string.Compare(e.GlobalCommandName, "SHADEMODE", true) == 0
                || string.Compare(e.GlobalCommandName, "3DORBIT", true) == 0
                || string.Compare(e.GlobalCommandName, "3DCORBIT", true) == 0)
            {
                m_updateFlags |= UpdateFlags.VisualStyle_Update;
            }
            if (string.Compare(e.GlobalCommandName, "VIEWRES", true) == 0)  // VIEWRES不是dynamic的，响应这个以便动态更新。
            {
                m_updateFlags |= UpdateFlags.CircSides_SetCircSides;
            }
            if (string.Compare(e.GlobalCommandName, "U", true) == 0
                || string.Compare(e.GlobalCommandName, "REDO", true) == 0
                || string.Compare(e.GlobalCommandName, "MREDO", true) == 0
                || string.Compare(e.GlobalCommandName, "UNDO", true) == 0)   // U不是dynamic 所以捕获以便动态更新.?? 和Acad不同。
            {
                m_updateFlags |= UpdateFlags.UCSInfo_Update;
                m_updateFlags |= UpdateFlags.VisualStyle_Update;
                m_updateFlags |= UpdateFlags.CircSides_SetCircSides;
            }
            // Any SETVAR command end queues the lineweight display refresh, whatever variable was
            // set.
            if (string.Compare(e.GlobalCommandName.ToUpper(), "SETVAR", true) == 0)
            {
                m_updateFlags |= UpdateFlags.LineWeight_LWDisplayChanged;
            }
            // Only when ZwNetBase.m_XrefSel holds a saved selection: a REFEDIT end queues
            // discarding it, and any other command end queues restoring it at idle.
            if (null != ZwNetBase.m_XrefSel)
            {
                if (string.Compare(e.GlobalCommandName.ToUpper(), "REFEDIT", true) == 0)
                {
                    m_sysVarUpdate |= SysVarUpdateFlags.XrefEditOn;
                }
                else
                {
                    m_sysVarUpdate |= SysVarUpdateFlags.XrefEdit;
                }
            }
        }
        #region implied selection
        /// <summary>
        /// Replaces the static selection set with the active document's current implied selection
        /// and queues ImpliedSelChanged for the idle pass.
        /// </summary>
        private void MdiActiveDocument_ImpliedSelectionChanged(
            object sender, EventArgs e)
        {
            // Returns when no drawing is open.
            if (null == CurDwg())  // 只有在没有一个图形打开情况下为空。下面这一块完全和sdi moudle 相关.
                return;
            // Events from any document other than the MDI active one are ignored, so the static
            // set always describes the active document.
            Document doc = sender as Document;
            if (null == ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument
                || doc != ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument)
                return;
            ZwSoft.ZwCAD.EditorInput.Editor ed = doc.Editor;
            if (null == ed)
                return;
            // The old set is disposed before it is replaced, as in DocumentActivated.
            if (null != m_Selection)
            {
                m_Selection.Dispose();
                m_Selection = null;
            }
            m_Selection = ed.SelectImplied().Value;
            if (null != m_Selection && m_Selection.Count > 0)
                m_bIsObjectSelected = true;
            else
                m_bIsObjectSelected = false;
            // Queued even when the selection became empty, so the editors also clear their
            // content.
            m_updateFlags |= UpdateFlags.ImpliedSelChanged;
        }
        #endregion
        #region drawing state
        /// <summary>
        /// Returns the active database's TileMode, or false when no drawing is open or the read
        /// throws. Callers cannot tell those failures from a false value.
        /// </summary>
        public static bool GetTileMode()
        {
            bool bRet = false;
            if (null == CurDwg())  // 只有在没有一个图形打开情况下为空。下面这一块完全和sdi moudle 相关.
                return bRet;
            try
            {
                bRet = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TileMode;
            }
            catch { }
            return bRet;
        }

        /// <summary>
        /// Reflects the last selection read by DocumentActivated, ImpliedSelectionChanged or
        /// RemoveLockedObjects.
        /// </summary>
        public static bool IsObjectSelected()
        {
            return m_bIsObjectSelected;
        }
        /// <summary>
        /// Uses Open/Close rather than a transaction. A false result means not frozen, no current
        /// viewport, a non-viewport object, or a swallowed exception.
        /// </summary>
        public static bool IsVpFrozen(ZwSoft.ZwCAD.DatabaseServices.LayerTableRecord rec)
        {
            bool bRet = false;
            if (null == CurDwg())  // 只有在没有一个图形打开情况下为空。下面这一块完全和sdi moudle 相关.
                return bRet;
            if (null != Application.DocumentManager
                && null != Application.DocumentManager.MdiActiveDocument)
            {
                Viewport pVpt = null;
                try
                {
                    ZwSoft.ZwCAD.EditorInput.Editor pEditor = Application.DocumentManager.MdiActiveDocument.Editor;
                    if (pEditor.CurrentViewportObjectId.IsNull)
                    {
                        return bRet;
                    }
                    else
                    {
                        // Opened read-only; every path that obtains the object closes it: directly
                        // when the cast to Viewport fails, otherwise in finally.
                        DBObject pObj = pEditor.CurrentViewportObjectId.Open(OpenMode.ForRead);
                        if (null == pObj)
                            return bRet;
                        // When the cast fails, pVpt stays null, so finally does not close the
                        // object a second time after the Close call below.
                        pVpt = pObj as Viewport;
                        if (null == pVpt)
                        {
                            pObj.Close();
                            return bRet;
                        }
                        // If rec is null, the exception is swallowed by the empty catch and false
                        // is returned.
                        bRet = pVpt.IsLayerFrozenInViewport(rec.Id);
                    }
                }
                catch
                {
                }
                finally
                {
                    if (null != pVpt)
                        pVpt.Close();
                }
            }
            return bRet;
        }
        #endregion

        #region system variables
        /// <summary>
        /// Passes straight through to the application; no null check on the name.
        /// </summary>
        public static object GetSysVar(string vname)
        {
            return Application.GetSystemVariable(vname);
        }    // 方便lisp调用。
        /// <summary>
        /// A null name or value is ignored silently instead of being passed to the application.
        /// </summary>
        public static void SetSysVar(string vname, object value)
        {
            if (null == value || null == vname)
                return;
            Application.SetSystemVariable(vname, value);
        }    // 方便lisp调用。
        /// <summary>
        /// True only when the document manager exists and has an MDI active document.
        /// </summary>
        public static bool IsDocActivated()  // 这一块看起来有必要 曾经几次死在这儿。
        {
            return (null != Application.DocumentManager && (null != Application.DocumentManager.MdiActiveDocument));
        }
        #endregion

        #region  update control flag
        /// <summary>
        /// Public hook to force a full refresh on the next non-command idle pass. It also queues
        /// XrefEdit, so any saved xref selection is considered for restoring.
        /// </summary>
        public void SetNeedActivateAllCC()
        {
            m_bHasBeenInitialized = false;
            m_updateFlags |= UpdateFlags.ActiveAllCC;
            m_sysVarUpdate |= SysVarUpdateFlags.XrefEdit;
        }
        #endregion

        #region screen
        /// <summary>
        /// Does nothing when no document is active.
        /// </summary>
        public void UpdateScreen()
        {
            if (IsDocActivated())
                Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
        }
        #endregion
        /// <summary>
        /// The working database doubles as the test for whether any drawing is open; most handlers
        /// return early when it is null.
        /// </summary>
        public static Database CurDwg()
        {
            return HostApplicationServices.WorkingDatabase;
        }
        /// <summary>
        /// True while either a command or a lisp expression is running, according to the static
        /// flags the document handlers maintain.
        /// </summary>
        public static bool IsInCommand()
        {
            return m_bInCommand || m_bInLisp;
        }
        public static bool GetCommandStatus()
        {
            return ZwSoft.ZwCAD.ApplicationServices.Utilities.GetCommandStatus();
        }
        public static bool IsRunRibbon()
        {
            return ZwSoft.ZwCAD.ApplicationServices.Utilities.IsRibbonApp();
        }
        /// <summary>
        /// Finds the first document whose trimmed Name equals the trimmed argument, ignoring case.
        /// It activates that document only if it is not already active. It returns true when a
        /// match is found, including an already active one. It returns false when there is no match
        /// or on any exception, such as a null argument.
        /// </summary>
        public static bool MakeDocumentActived(string fullFileName)
        {
            bool bRet = false;
            ZwSoft.ZwCAD.ApplicationServices.Document docToActivate = null;
            try
            {
                foreach (ZwSoft.ZwCAD.ApplicationServices.Document doc in ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager)
                {
                    if (string.Compare(fullFileName.Trim(), doc.Name.Trim(), true) == 0)  // 名字等同，不区分大小写。
                    {
                        docToActivate = doc;
                        break;
                    }
                }
                if (null != docToActivate)
                {
                    if (Application.DocumentManager.MdiActiveDocument != docToActivate)
                    {
                        ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument = docToActivate;
                    }
                    bRet = true;
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }
        // 这两个函数逻辑上是一样的 和分解，编辑删除等操作不一样。
        #region locked objects
        public static void RemoveObjectsOnLockedLayer(Transaction tr, ref int nObjectsOnLockedLayerCounts)
        {
            // Opens each selected object for write in the caller's transaction. An open that
            // throws OnLockedLayer counts as on a locked layer. Entities that open are kept, while
            // non-entities and other failures are dropped without being counted. The implied
            // selection is rewritten only when at least one object was counted. Early returns
            // leave the caller's ref count unchanged.
            if (false == IsObjectSelected())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return;
            if (null == ImpliedSelection || ImpliedSelection.Count <= 0)
                return;
            ObjectId[] ids = ImpliedSelection.GetObjectIds();
            List<ObjectId> allUnlockLayerIds = new List<ObjectId>();
            int nLockedObjectCounts = 0;
            foreach (ObjectId id in ids)  // 在所有的选中的object中
            {
                try
                {
                    // Opening for write is the test itself. The write-opened objects stay with the
                    // caller's transaction, so the caller decides whether to commit.
                    Entity e = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (null != e)
                        allUnlockLayerIds.Add(id);
                }
                catch (ZwSoft.ZwCAD.Runtime.Exception ex)
                {
                    if (ex.ErrorStatus == ErrorStatus.OnLockedLayer)
                        ++nLockedObjectCounts;
                }
            }
            // Unlike RemoveLockedObjects, m_Selection is not re-read here after the implied
            // selection is rewritten.
            if (nLockedObjectCounts > 0)  // 有被锁定的情况下重新选择。
                doc.Editor.SetImpliedSelection(allUnlockLayerIds.ToArray());
            nObjectsOnLockedLayerCounts = nLockedObjectCounts;
        }
        /// <summary>
        /// Treats an MInsertBlock as locked when it has xdata under lockedAppName. Every other
        /// object is kept. Objects are opened read-only in the caller's transaction. As in the
        /// method above, early returns leave the caller's ref count unchanged.
        /// </summary>
        public static void RemoveLockedObjects(Transaction tr, ref int nLockedEntCounts)
        {
            if (false == IsObjectSelected())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return;
            if (null == ImpliedSelection || ImpliedSelection.Count <= 0)
                return;
            ObjectId[] ids = ImpliedSelection.GetObjectIds();
            List<ObjectId> allUnlockLayerIds = new List<ObjectId>();
            int nLockedObjectCounts = 0;
            // Only the presence of xdata under this application name matters; its contents are
            // never read.
            string lockedAppName = "abc";
            foreach (ObjectId id in ids)  // 在所有的选中的object中
            {
                MInsertBlock minsert = tr.GetObject(id, OpenMode.ForRead) as MInsertBlock;
                if (null != minsert)
                {
                    // The buffer is disposed right away because only its existence is tested.
                    ResultBuffer resBuf = minsert.GetXDataForApplication(lockedAppName);
                    if (null != resBuf)
                    {
                        resBuf.Dispose();
                        nLockedObjectCounts++;
                    }
                    else
                        allUnlockLayerIds.Add(id);
                }
                else
                    allUnlockLayerIds.Add(id);
            }
            if (nLockedObjectCounts > 0)  // 有被锁定的情况下重新选择。
            {
                Editor ed = doc.Editor;
                // 这里包装一下改成 数组合适啊。
                ed.SetImpliedSelection(allUnlockLayerIds.ToArray());
                // The static set is refreshed immediately, so ImpliedSelection and later callers
                // see the filtered selection without waiting for the selection-changed event.
                if (null != m_Selection)
                {
                    m_Selection.Dispose();
                    m_Selection = null;
                }
                m_Selection = ed.SelectImplied().Value;
            }
            // Reports how many inserts were excluded. For example, three selected inserts, one of
            // which has the xdata, yield a count of 1 and a new selection of two ids.
            nLockedEntCounts = nLockedObjectCounts;
        }
        /// <summary>
        /// Builds a warning from resource strings, each count formatted into the ID_RB3826 text as
        /// argument 0. With both counts positive, the title is fixed and the message has two lines,
        /// the locked-layer line first. With one positive count, the title comes from a resource
        /// and the message has one line. When neither count is positive, no box is shown.
        /// </summary>
        public static void ExcludeObjectMessageBox(int iNumOfLockedObjects, int iNumOfObjectsOnLockedLayer)
        {
            string strTitle = "";
            string strMessage = "";
            if (iNumOfLockedObjects > 0 && iNumOfObjectsOnLockedLayer > 0)
            {
                strTitle = "ZWCAD";
                string strOnLockedLayer = SupportResourceUtil.GetString("ID_RB3821");
                string strCountFormat = SupportResourceUtil.GetString("ID_RB3826");
                strMessage = strMessage + strOnLockedLayer + string.Format(strCountFormat, iNumOfObjectsOnLockedLayer);
                strMessage += "\n";
                string strLockedObjects = SupportResourceUtil.GetString("ID_RB4311");
                strMessage = strMessage + strLockedObjects + string.Format(strCountFormat, iNumOfLockedObjects);
            }
            else if (iNumOfLockedObjects > 0)
            {
                strTitle += SupportResourceUtil.GetString("ID_RB4312");  // locklayer
                string strLockedObjects = SupportResourceUtil.GetString("ID_RB4311");
                string strCountFormat = SupportResourceUtil.GetString("ID_RB3826");
                strMessage = strMessage + strLockedObjects + string.Format(strCountFormat, iNumOfLockedObjects);
            }
            else if (iNumOfObjectsOnLockedLayer > 0)
            {
                strTitle += SupportResourceUtil.GetString("ID_RB3827");
                string strOnLockedLayer = SupportResourceUtil.GetString("ID_RB3821");
                string strCountFormat = SupportResourceUtil.GetString("ID_RB3826");
                strMessage = strMessage + strOnLockedLayer + string.Format(strCountFormat, iNumOfObjectsOnLockedLayer);
            }
            else
                return;
            // The message box is modal, so the call blocks until the user closes it.
            System.Windows.Forms.MessageBox.Show(strMessage, strTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        }
        #endregion
    }
}
