// The host's part for every test, as the ribbon program does it: the ribbon loads GarreBex's
// resources and its hub, then a drawing opens and becomes active. Each test gets a fresh drawing
// with layers Walls, Doors (locked) and Hidden (frozen), a DASHED linetype, a Notes text style and
// an Arch dimension style; system variables it changes are put back afterwards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreBex;
using Xunit;
using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreBex.Tests
{
    /// <summary>
    /// Sent and the hub's state are static, so the tests run one at a time.
    /// </summary>
    public abstract class RibbonHost : IDisposable
    {
        protected const string DrawingName = "C:\\drawings\\plan.dwg";
        readonly Dictionary<string, object> changedVariables = new Dictionary<string, object>();
        protected readonly ZwDocNet Hub;
        protected readonly Document Doc;
        protected readonly ObjectId Walls, Doors, Hidden, Dashed, Notes, Arch;

        protected RibbonHost()
        {
            // Resources are loaded before the hub is made, as the ribbon program does.
            new SupportResourceUtil(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"));
            // The hub exists before the drawing opens, so it sees the activation; the drawing's
            // tests check this.
            Hub = new ZwDocNet();
            Database db = new Database();
            LayerTable layers = (LayerTable)db.LayerTableId.Open(OpenMode.ForWrite);
            Walls = layers.Add(new LayerTableRecord { Name = "Walls", LinetypeObjectId = db.ContinuousLinetype });
            Doors = layers.Add(new LayerTableRecord { Name = "Doors", IsLocked = true, LinetypeObjectId = db.ContinuousLinetype });
            Hidden = layers.Add(new LayerTableRecord { Name = "Hidden", IsFrozen = true, LinetypeObjectId = db.ContinuousLinetype });
            Dashed = ((LinetypeTable)db.LinetypeTableId.Open(OpenMode.ForWrite)).Add(new LinetypeTableRecord { Name = "DASHED" });
            Notes = ((TextStyleTable)db.TextStyleTableId.Open(OpenMode.ForWrite)).Add(new TextStyleTableRecord { Name = "Notes", TextSize = 3.5 });
            Arch = ((DimStyleTable)db.DimStyleTableId.Open(OpenMode.ForWrite)).Add(new DimStyleTableRecord { Name = "Arch" });
            // Opening makes the drawing active, and the hub takes it as its current document.
            Doc = Application.DocumentManager.Open(DrawingName, db);
        }

        protected Database Db { get { return Doc.Database; } }
        protected static List<CWpfMessage> Sent { get { return ZwWpfHelp.m_MsgCenter.Sent; } }

        protected ObjectId Add(Entity entity)
        {
            return Db.AppendEntity(entity);
        }

        protected void Select(params ObjectId[] ids)
        {
            Doc.Editor.SetImpliedSelection(ids);
        }

        protected T Open<T>(ObjectId id) where T : DBObject
        {
            return (T)id.Open(OpenMode.ForRead);
        }

        // One idle pass of the program; the types of the messages the hub sent in it, in order.
        protected static List<MsgType> Idle()
        {
            // Cleared first, so only this pass's messages are returned.
            Sent.Clear();
            Application.RaiseIdle();
            return Sent.Select(m => m.Type).ToList();
        }

        // Compared as text: xunit takes an array of an enum for an array of its integer type under Mono.
        protected static void AssertTypes(IEnumerable<MsgType> expected, IEnumerable<MsgType> actual)
        {
            Assert.Equal(string.Join(", ", expected), string.Join(", ", actual));
        }

        protected void SetVariable(string name, object value)
        {
            // Only the first old value is kept. A variable set twice, such as HatchCreation to 0
            // then 1, is put back to its value from before the test.
            if (!changedVariables.ContainsKey(name))
            {
                changedVariables[name] = Application.GetSystemVariable(name);
            }
            ZwDocNet.SetSysVar(name, value);
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, object> variable in changedVariables)
            {
                Application.SetSystemVariable(variable.Key, variable.Value);
            }
            // A command left running is cancelled, so the next test starts outside one.
            if (Utilities.GetCommandStatus())
            {
                Application.DocumentManager.MdiActiveDocument.EndCommand(true);
            }
            Idle();
            Idle();
            // This also closes drawings a test opened itself.
            foreach (Document doc in Application.DocumentManager)
            {
                doc.CloseAndDiscard();
            }
            Hub.unRegCtxReactor();
            // Cleared last, so the next test's constructor starts with only its own messages.
            Sent.Clear();
        }
    }
}
