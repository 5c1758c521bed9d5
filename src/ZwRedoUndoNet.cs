/*
 * Keeps the ribbon's undo and redo buttons in step with the drawing. Static flags hold the last
 * states supplied through the setters, and RedoUndo_Idle compares them with the live availability
 * reported by Utilities. It sends a ribbon notify message for each state that differs. The idle
 * check does nothing until some instance has been constructed.
 */
using System.Windows.Forms;
using ZwRibbonBase;
using System.Collections.Generic;
using ZwSoft.ZwCAD.ApplicationServices;

namespace GarreBex
{
    public class ZwRedoUndoNet
    {
        //保存Redo或Undo最大条数
        public const int nMaxItems = 200;

        /// <summary>
        /// Shared by all instances; the idle handler only reads them, so it sends a message on each
        /// idle pass until a setter records the new state.
        /// </summary>
        static bool m_bIsRedoEnabled = false;
        static bool m_bIsUndoEnabled = false;
        static bool m_bInitialized = false;

        public ZwRedoUndoNet()
        {
            m_bInitialized = true;
        }

        public void SetUndoEnabled(bool enabled)
        {
            m_bIsUndoEnabled = enabled;
        }

        public void SetRedoEnabled(bool enabled)
        {
            m_bIsRedoEnabled = enabled;
        }

        public static void RedoUndo_Idle()
        {
            if (!m_bInitialized || (ZwDocNet.CurDwg() == null))
            {
                return;
            }

            bool bIsRedoEnabled = IsRedoAvailable();
            if (m_bIsRedoEnabled != bIsRedoEnabled)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.Ribbon_Notify_QueryNewRedoState, bIsRedoEnabled, null);
            }

            bool bIsUndoEnabled = IsUndoAvailable();
            if (m_bIsUndoEnabled != bIsUndoEnabled)
            {
                ZwWpfHelp.m_MsgCenter.SendMessage(null, null, MsgType.Ribbon_Notify_QueryNewUndoState, bIsUndoEnabled, null);
            }
        }

        public static bool IsUndoAvailable()
        {
            return Utilities.IsUndoAvailable();
        }

        public static bool IsRedoAvailable()
        {
            return Utilities.IsMultiRedoAvailable();
        }

        /// <summary>
        /// Both history lists are capped at nMaxItems entries.
        /// </summary>
        public List<MgdUndoCommandInfo> GetUndoHistory()
        {
            //支持历史记录的显示
            List<MgdUndoCommandInfo> info = Utilities.GetUndoCommandNames(nMaxItems);
            return info;
        }

        public List<MgdUndoCommandInfo> GetRedoHistory()
        {
            //支持历史记录的显示
            List<MgdUndoCommandInfo> info = Utilities.GetRedoCommandNames(nMaxItems);
            return info;
        }
    }
}
