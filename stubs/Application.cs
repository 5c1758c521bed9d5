// Stand-in for the host (ZwCAD's managed API, ZwSoft.ZwCAD.ApplicationServices): the application
// with its system variables and events, and the open documents. The host's own part (a test, the
// example) opens drawings with DocumentManager.Open, runs commands with StartCommand/EndCommand and
// raises the idle event with RaiseIdle; everything else is the API that GarreBex calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.GraphicsSystem;

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
    public delegate void LispWillStartEventHandler(object sender, LispWillStartEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name, bool changed)
        {
            Name = name;
            Changed = changed;
        }

        public string Name { get; private set; }
        public bool Changed { get; private set; }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; private set; }
    }

    public class LispWillStartEventArgs : EventArgs
    {
    }

    public enum DocumentLockMode
    {
        Write
    }

    public class DocumentLock : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, and both LockDocument overloads below hand out this
        /// empty lock without locking anything, whereas in ZwCAD the lock holds the document until
        /// it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class MgdUndoCommandInfo
    {
        public string CommandName { get; set; }
    }

    public static class Application
    {
        // Every system variable that GarreBex reads, with the host's default; the drawing's own
        // (CLAYER, CECOLOR, TILEMODE, ...) live in the working Database.
        static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "CVPORT", (short)2 }, { "TEXTSIZE", 2.5 }, { "UCSNAME", "" }, { "WORLDUCS", (short)1 }, { "VIEWRES", (short)1000 },
            { "LUPREC", (short)4 }, { "PERSPECTIVE", (short)0 }, { "CPROFILE", "Default" }, { "ZWRIBBONTABHIDE", (short)0 },
            { "FIELDEVAL", (short)31 }, { "ATTMODE", (short)1 }, { "UCSICON", (short)3 },
            { "HatchCreation", (short)0 }, { "MtextCreation", (short)0 },
            { "FCMPMODE", (short)0 }, { "FCMPFRONT", (short)1 }, { "FCMPCOLOR1", "1" }, { "FCMPCOLOR2", "3" },
            { "FCMPSHOW1", (short)1 }, { "FCMPSHOW2", (short)1 }, { "FCMPSHOWCOMMON", (short)1 }, { "FCMPRCSHAPE", (short)0 },
            { "FCMPRCMARGIN", 1.0 }, { "FCMPDIFFINDEX", (short)0 }, { "FCMPDIFFTOTAL", (short)0 },
            { "FCMPFIRSTPATH", "" }, { "FCMPFIRSTSAVETIME", "" }, { "FCMPFIRSTEDITBY", "" },
            { "FCMPSECONDPATH", "" }, { "FCMPSECONDSAVETIME", "" }, { "FCMPSECONDEDITBY", "" },
            { "HPSEPARATE", (short)0 }, { "HATCHTYPE", (short)0 }, { "HPINHERIT", (short)0 }, { "HPISLANDDETECTIONMODE", (short)1 },
            { "HPISLANDDETECTION", (short)0 }, { "HPGAPTOL", 0.0 }, { "HPBOUND", (short)1 }, { "HPLAYER", "." }, { "HPASSOC", (short)1 },
            { "HPANNOTATIVE", (short)0 }, { "HPNAME", "ANSI31" }, { "HPSPACE", 1.0 }, { "HPDOUBLE", (short)0 }, { "HPDRAWORDER", (short)3 },
            { "HPSCALE", 1.0 }, { "HPANG", 0.0 }, { "HPCOLOR", "." }, { "HPBACKGROUNDCOLOR", "." }, { "HPTRANSPARENCY", "ByLayer" },
            { "HPRELATIVEPS", (short)0 }, { "GFSHIFT", (short)0 }, { "GFCLRSTATE", (short)0 }, { "GFCLRLUM", 1.0 },
            { "GFCLR1", "5" }, { "GFCLR2", "2" }, { "GFANG", 0.0 }, { "GFNAME", (short)1 },
            { "POINTCLOUDDISPLAY", (short)1 }, { "POINTCLOUDPOINTSIZE", (short)2 }, { "POINTCLOUDLOD", (short)10 }, { "POINTCLOUDBOUNDARY", (short)1 }
        };

        static Application()
        {
            DocumentManager = new DocumentCollection();
        }

        public static DocumentCollection DocumentManager { get; private set; }

        public static event SystemVariableChangedEventHandler SystemVariableChanged;
        public static event EventHandler Idle;

        public static object GetSystemVariable(string name)
        {
            object value;
            Database db = HostApplicationServices.WorkingDatabase;
            if (db != null && db.TryGetSystemVariable(name, out value))
            {
                return value;
            }
            // A name that is neither one of the working drawing's variables nor in the table above
            // gives null in this stub, where ZwCAD throws for an unknown system variable.
            return systemVariables.TryGetValue(name, out value) ? value : null;
        }

        // Stores the value in the type the variable already has, then raises SystemVariableChanged.
        public static void SetSystemVariable(string name, object value)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            if (db != null && db.TrySetSystemVariable(name, value))
            {
                return;
            }
            // Any name reaches the table here, even one the host does not know, so an unknown
            // variable is added rather than rejected as ZwCAD rejects it.
            object old;
            if (systemVariables.TryGetValue(name, out old) && old != null && value is IConvertible)
            {
                value = Convert.ChangeType(value, old.GetType(), CultureInfo.InvariantCulture);
            }
            systemVariables[name] = value;
            OnSystemVariableChanged(name);
        }

        internal static void OnSystemVariableChanged(string name)
        {
            if (SystemVariableChanged != null)
            {
                SystemVariableChanged(null, new SystemVariableChangedEventArgs(name, true));
            }
        }

        // The host's part: the program goes idle.
        public static void RaiseIdle()
        {
            if (Idle != null)
            {
                Idle(null, EventArgs.Empty);
            }
        }

        public static DialogResult ShowModalDialog(Form formToShow)
        {
            // The form is shown with no owner window here, unlike the host, which shows it modally
            // over its own main window.
            return formToShow.ShowDialog();
        }

        // Opens the host's help; there is no help viewer in this stand-in.
        public static void InvokeHelp(string helpFile, string topic)
        {
        }
    }

    public class DocumentCollection : IEnumerable<Document>
    {
        readonly List<Document> documents = new List<Document>();
        Document active;

        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        public int Count { get { return documents.Count; } }

        // Making a document active makes its drawing the working one, then raises DocumentActivated.
        public Document MdiActiveDocument
        {
            get { return active; }
            set
            {
                if (value == active || (value != null && !documents.Contains(value)))
                {
                    return;
                }
                active = value;
                HostApplicationServices.WorkingDatabase = value == null ? null : value.Database;
                if (value != null && DocumentActivated != null)
                {
                    DocumentActivated(this, new DocumentCollectionEventArgs(value));
                }
            }
        }

        // The host's part: opens a drawing under a file name and makes it active.
        public Document Open(string fileName, Database database)
        {
            Document document = new Document(fileName, database);
            documents.Add(document);
            MdiActiveDocument = document;
            return document;
        }

        internal void Close(Document document)
        {
            if (DocumentToBeDestroyed != null)
            {
                DocumentToBeDestroyed(this, new DocumentCollectionEventArgs(document));
            }
            documents.Remove(document);
            if (active == document)
            {
                active = null;
                HostApplicationServices.WorkingDatabase = null;
                MdiActiveDocument = documents.LastOrDefault();
            }
        }

        public IEnumerator<Document> GetEnumerator()
        {
            return documents.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Document
    {
        internal readonly List<string> UndoHistory = new List<string>();
        internal readonly List<string> RedoHistory = new List<string>();

        internal Document(string name, Database database)
        {
            Name = name;
            Database = database;
            database.Filename = name;
            Editor = new Editor(this);
            GraphicsManager = new Manager();
        }

        public event EventHandler ImpliedSelectionChanged;
        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event LispWillStartEventHandler LispWillStart;
        public event EventHandler LispCancelled;
        public event EventHandler LispEnded;

        public string Name { get; private set; }
        public Database Database { get; private set; }
        public Editor Editor { get; private set; }
        public Manager GraphicsManager { get; private set; }
        public TransactionManager TransactionManager { get { return Database.TransactionManager; } }

        // The command that runs now, if any.
        internal string ActiveCommand { get; private set; }
        internal uint ObjectsChangeControlFlag { get; set; }

        public Database TryGetDatabase()
        {
            return Database;
        }

        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }

        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails)
        {
            return new DocumentLock();
        }

        internal void OnImpliedSelectionChanged()
        {
            if (ImpliedSelectionChanged != null)
            {
                ImpliedSelectionChanged(this, EventArgs.Empty);
            }
        }

        // The host's part: a command starts.
        public void StartCommand(string globalCommandName)
        {
            ActiveCommand = globalCommandName;
            if (CommandWillStart != null)
            {
                CommandWillStart(this, new CommandEventArgs(globalCommandName));
            }
        }

        // The host's part: the running command ends or is cancelled. U/UNDO undo the last command
        // and REDO/MREDO redo it; any other command that ends goes on the undo history.
        public void EndCommand(bool cancelled)
        {
            string name = ActiveCommand;
            if (name == null)
            {
                return;
            }
            ActiveCommand = null;
            string upper = name.ToUpperInvariant();
            if (!cancelled)
            {
                if (upper == "U" || upper == "UNDO")
                {
                    Move(UndoHistory, RedoHistory);
                }
                else if (upper == "REDO" || upper == "MREDO")
                {
                    Move(RedoHistory, UndoHistory);
                }
                else
                {
                    UndoHistory.Add(name);
                    RedoHistory.Clear();
                }
            }
            CommandEventHandler handler = cancelled ? CommandCancelled : CommandEnded;
            if (handler != null)
            {
                handler(this, new CommandEventArgs(name));
            }
        }

        static void Move(List<string> from, List<string> to)
        {
            if (from.Count > 0)
            {
                to.Add(from[from.Count - 1]);
                from.RemoveAt(from.Count - 1);
            }
        }

        // The host's part: closes the document without saving.
        public void CloseAndDiscard()
        {
            Application.DocumentManager.Close(this);
        }
    }
}
