// Stand-in for the host (ZwCAD's managed API, ZwSoft.ZwCAD.EditorInput): the document's editor with
// its implied (pick-first) selection, and the common properties of that selection.
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZwSoft.ZwCAD.EditorInput
{
    public class SelectionSet : IDisposable
    {
        readonly ObjectId[] ids;

        internal SelectionSet(IEnumerable<ObjectId> ids)
        {
            this.ids = ids.ToArray();
        }

        public int Count { get { return ids.Length; } }

        public ObjectId[] GetObjectIds()
        {
            return (ObjectId[])ids.Clone();
        }

        public void Dispose()
        {
        }

        public static implicit operator ObjectId[](SelectionSet selectionSet)
        {
            return selectionSet == null ? null : selectionSet.GetObjectIds();
        }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(SelectionSet value)
        {
            Value = value;
        }

        // Null when nothing is selected.
        public SelectionSet Value { get; private set; }
    }

    public class Editor
    {
        readonly Document document;
        readonly ViewTableRecord currentView = new ViewTableRecord { Name = "" };
        List<ObjectId> implied = new List<ObjectId>();

        internal Editor(Document document)
        {
            this.document = document;
        }

        // In a layout (TILEMODE 0) the viewport whose number is CVPORT, else none.
        public ObjectId CurrentViewportObjectId
        {
            get
            {
                // In model space (TILEMODE 1) this stub gives a null id, while the host gives the
                // id of the current model-space viewport.
                if (document.Database.TileMode)
                {
                    return ObjectId.Null;
                }
                int number = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
                return document.Database.Entities.OfType<Viewport>().Where(v => v.Number == number).Select(v => v.ObjectId).FirstOrDefault();
            }
        }

        public PromptSelectionResult SelectImplied()
        {
            return new PromptSelectionResult(implied.Count > 0 ? new SelectionSet(implied) : null);
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            implied = selectedObjects == null ? new List<ObjectId>() : selectedObjects.ToList();
            document.OnImpliedSelectionChanged();
        }

        public ViewTableRecord GetCurrentView()
        {
            // Every call returns the same unnamed record with default values in this stub, while
            // the host builds a new record from the current view's centre, size and direction.
            return currentView;
        }

        // Redraws the drawing window; the display is not rebuilt here.
        public void UpdateScreen()
        {
        }
    }

    // The properties that all entities of the active document's implied selection share, or the
    // value that stands for "varies" (a null id, the None colour, lineweight -4, method kInvalid).
    public class SelectionSetUniformInfos
    {
        static List<Entity> Selected()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            SelectionSet set = doc == null ? null : doc.Editor.SelectImplied().Value;
            return set == null ? new List<Entity>() : set.GetObjectIds().Select(id => id.Open(OpenMode.ForRead)).OfType<Entity>().ToList();
        }

        static T Same<T>(IEnumerable<T> values, T varies)
        {
            List<T> distinct = values.Distinct().ToList();
            return distinct.Count == 1 ? distinct[0] : varies;
        }

        static Color Varies { get { return Color.FromColorIndex(ColorMethod.None, 257); } }

        static LayerTableRecord LayerOf(Entity entity)
        {
            return (LayerTableRecord)entity.LayerId.Open(OpenMode.ForRead);
        }

        public ObjectId getSameLayerId() { return Same(Selected().Select(e => e.LayerId), ObjectId.Null); }
        public Color getSameColor() { return Same(Selected().Select(e => e.Color), Varies); }
        public Color getSameLayerColor() { return Same(Selected().Select(e => LayerOf(e).Color), Varies); }
        public ObjectId getSameLineTypeId() { return Same(Selected().Select(e => e.LinetypeId), ObjectId.Null); }
        public LineWeight getSameLineWeight() { return Same(Selected().Select(e => e.LineWeight), (LineWeight)(-4)); }
        // noText / notDimSelected: set when no picked object is a text / a dimension.
        public ObjectId getSameTextStyleId(ref bool noText)
        {
            List<ObjectId> styles = Selected().OfType<DBText>().Select(t => t.TextStyleId).ToList();
            noText = styles.Count == 0;
            return Same(styles, ObjectId.Null);
        }

        public ObjectId getSameTableStyleId() { return Same(Selected().OfType<Table>().Select(t => t.TableStyle), ObjectId.Null); }
        public ObjectId getSameMLeaderStyleId() { return Same(Selected().OfType<MLeader>().Select(m => m.MLeaderStyle), ObjectId.Null); }

        public ObjectId getSameDimStyleId(ref bool notDimSelected)
        {
            List<ObjectId> styles = Selected().Select(e => e is Dimension ? ((Dimension)e).DimensionStyle
                : e is Leader ? ((Leader)e).DimensionStyle : e is FeatureControlFrame ? ((FeatureControlFrame)e).DimensionStyle : ObjectId.Null).Where(id => !id.IsNull).ToList();
            notDimSelected = styles.Count == 0;
            return Same(styles.Select(id => id.Database.GetDimensionStyleParentId(id)), ObjectId.Null);
        }

        // { method, value }: the alpha for ByAlpha, the layer's alpha for ByLayer, 0 for ByBlock.
        public int[] getSameTransMethodAndValue()
        {
            IEnumerable<Tuple<int, int>> pairs = Selected().Select(e => Tuple.Create(
                e.Transparency.IsByAlpha ? (int)TransparencyMethod.kByAlpha : e.Transparency.IsByBlock ? (int)TransparencyMethod.kByBlock : (int)TransparencyMethod.kByLayer,
                e.Transparency.IsByAlpha ? e.Transparency.Alpha : e.Transparency.IsByBlock ? 0 : (int)LayerOf(e).Transparency.Alpha));
            Tuple<int, int> same = Same(pairs, Tuple.Create((int)TransparencyMethod.kInvalid, 255));
            return new[] { same.Item1, same.Item2 };
        }
    }
}
