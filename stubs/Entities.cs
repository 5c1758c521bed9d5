// Stand-in for the host (ZwCAD's managed API, ZwSoft.ZwCAD.DatabaseServices): the entities that
// GarreBex reads and changes, each holding its properties as plain state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using ZwSoft.ZwCAD.Colors;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
        LineWeight005 = 5,
        LineWeight009 = 9,
        LineWeight013 = 13,
        LineWeight015 = 15,
        LineWeight018 = 18,
        LineWeight020 = 20,
        LineWeight025 = 25,
        LineWeight030 = 30,
        LineWeight035 = 35,
        LineWeight040 = 40,
        LineWeight050 = 50,
        LineWeight053 = 53,
        LineWeight060 = 60,
        LineWeight070 = 70,
        LineWeight080 = 80,
        LineWeight090 = 90,
        LineWeight100 = 100,
        LineWeight106 = 106,
        LineWeight120 = 120,
        LineWeight140 = 140,
        LineWeight158 = 158,
        LineWeight200 = 200,
        LineWeight211 = 211
    }

    // Names a lineweight as the ribbon lists it: ByLayer, ByBlock, Default or "0.25 mm".
    public class LineWeightConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string) || !(value is LineWeight))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
            LineWeight lineWeight = (LineWeight)value;
            if (lineWeight == LineWeight.ByLineWeightDefault)
            {
                return "Default";
            }
            return lineWeight < 0 ? lineWeight.ToString() : ((int)lineWeight / 100.0).ToString("0.00", CultureInfo.InvariantCulture) + " mm";
        }
    }

    public enum AnnotativeStates
    {
        NotApplicable,
        True,
        False
    }

    public abstract class Entity : DBObject
    {
        protected Entity()
        {
            Color = Color.FromColorIndex(ColorMethod.None, 256);
            LineWeight = LineWeight.ByLayer;
        }

        /// <summary>
        /// Setters here store the value whatever mode the object was opened in; in ZwCAD, setting a
        /// property on an entity opened only for read throws.
        /// </summary>
        public ObjectId LayerId { get; set; }
        public Color Color { get; set; }
        public ObjectId LinetypeId { get; set; }
        public LineWeight LineWeight { get; set; }
        public Transparency Transparency { get; set; }
    }

    public class Line : Entity
    {
    }

    public class DBText : Entity
    {
        public ObjectId TextStyleId { get; set; }
    }

    public class Dimension : Entity
    {
        public ObjectId DimensionStyle { get; set; }
        public DimStyleTableRecord DimstyleData { get; set; }
    }

    public class Leader : Entity
    {
        public ObjectId DimensionStyle { get; set; }
        public DimStyleTableRecord DimstyleData { get; set; }
    }

    public class FeatureControlFrame : Entity
    {
        public ObjectId DimensionStyle { get; set; }
        public DimStyleTableRecord DimstyleData { get; set; }
    }

    public class BlockReference : Entity
    {
    }

    public class MInsertBlock : BlockReference
    {
    }

    public class MLeader : Entity
    {
        public ObjectId MLeaderStyle { get; set; }
    }

    // A paper space viewport: its number is the CVPORT value that makes it current.
    public class Viewport : Entity
    {
        readonly HashSet<ObjectId> frozenLayers = new HashSet<ObjectId>();

        public int Number { get; set; }

        public bool IsLayerFrozenInViewport(ObjectId layerId)
        {
            return frozenLayers.Contains(layerId);
        }

        public void FreezeLayersInViewport(IEnumerator layerIds)
        {
            while (layerIds.MoveNext())
            {
                frozenLayers.Add((ObjectId)layerIds.Current);
            }
        }

        public void ThawLayersInViewport(IEnumerator layerIds)
        {
            while (layerIds.MoveNext())
            {
                frozenLayers.Remove((ObjectId)layerIds.Current);
            }
        }
    }

    // An attached DGN, PDF or DWF underlay.
    public class UnderlayReference : Entity
    {
        public UnderlayReference()
        {
            IsOn = true;
            Contrast = 50;
        }

        public int Contrast { get; set; }
        public int Fade { get; set; }
        public bool IsOn { get; set; }
        public bool Monochrome { get; set; }
    }

    public enum HatchPatternType
    {
        UserDefined,
        PreDefined,
        CustomDefined
    }

    public enum HatchStyle
    {
        Normal,
        Outer,
        Ignore
    }

    public struct GradientColor
    {
        public GradientColor(Color color, float value)
            : this()
        {
            Color = color;
            Value = value;
        }

        public Color Color { get; private set; }
        public float Value { get; private set; }
    }

    public class Hatch : Entity
    {
        GradientColor[] gradientColors = new GradientColor[0];

        public Hatch()
        {
            PatternType = HatchPatternType.PreDefined;
            PatternName = "ANSI31";
            PatternScale = 1.0;
            PatternSpace = 1.0;
            NumberOfLoops = 1;
            Annotative = AnnotativeStates.False;
            BackgroundColor = Color.FromColorIndex(ColorMethod.None, 257);
        }

        public bool IsSolidFill { get { return !IsGradient && string.Compare(PatternName, "SOLID", true) == 0; } }
        public bool IsGradient { get { return gradientColors.Length > 0; } }
        public HatchPatternType PatternType { get; set; }
        public string PatternName { get; set; }
        public string GradientName { get; set; }
        public double GradientAngle { get; set; }
        public float GradientShift { get; set; }
        public bool GradientOneColorMode { get; set; }
        public float ShadeTintValue { get; set; }
        public Color BackgroundColor { get; set; }
        public double PatternAngle { get; set; }
        public double PatternScale { get; set; }
        public double PatternSpace { get; set; }
        public bool PatternDouble { get; set; }
        public bool Associative { get; set; }
        public HatchStyle HatchStyle { get; set; }
        public AnnotativeStates Annotative { get; set; }
        public int NumberOfLoops { get; set; }

        public GradientColor[] GetGradientColors()
        {
            return (GradientColor[])gradientColors.Clone();
        }

        public void SetGradientColors(GradientColor[] colors)
        {
            gradientColors = (GradientColor[])colors.Clone();
        }

        // One-colour gradients: the second colour is the first one tinted toward white by the value.
        public void setShadeTintValueAndColor2(float value)
        {
            ShadeTintValue = value;
            if (gradientColors.Length == 2)
            {
                Color first = gradientColors[0].Color;
                Func<byte, byte> tint = c => (byte)(c + (255 - c) * value);
                gradientColors[1] = new GradientColor(Color.FromRgb(tint(first.Red), tint(first.Green), tint(first.Blue)), gradientColors[1].Value);
            }
        }
    }

    [Flags]
    public enum CellStates
    {
        None = 0,
        ContentLocked = 1,
        FormatLocked = 4
    }

    public enum CellAlignment
    {
        TopLeft = 1,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    public enum DataType
    {
        Unknown = 0,
        Long = 1,
        Double = 2,
        String = 4,
        Date = 8,
        Point3d = 0x21,
        General = 0x200
    }

    public enum UnitType
    {
        Unitless = 0,
        Angle = 2,
        Currency = 0x10,
        Percentage = 0x20
    }

    public struct DataTypeParameter
    {
        public DataTypeParameter(DataType dataType, UnitType unitType)
            : this()
        {
            DataType = dataType;
            UnitType = unitType;
        }

        public DataType DataType { get; private set; }
        public UnitType UnitType { get; private set; }
    }

    public class CellRange
    {
        public CellRange(int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            TopRow = topRow;
            LeftColumn = leftColumn;
            BottomRow = bottomRow;
            RightColumn = rightColumn;
        }

        public int TopRow { get; private set; }
        public int LeftColumn { get; private set; }
        public int BottomRow { get; private set; }
        public int RightColumn { get; private set; }
        public bool IsSingleCell { get { return TopRow == BottomRow && LeftColumn == RightColumn; } }
        public bool IsMerged { get; private set; }

        internal bool Contains(int row, int column)
        {
            return row >= TopRow && row <= BottomRow && column >= LeftColumn && column <= RightColumn;
        }

        internal CellRange AsMerged()
        {
            return new CellRange(TopRow, LeftColumn, BottomRow, RightColumn) { IsMerged = true };
        }
    }

    // A table: a grid of cells, row 0 styled _TITLE, row 1 _HEADER and the rest _DATA.
    // SubSelection is the range of cells picked in the drawing.
    public class Table : Entity
    {
        class Cell
        {
            public CellStates State;
            public int Contents = 1;
            public Color Background = Color.FromColorIndex(ColorMethod.None, 257);
            public CellAlignment Alignment = CellAlignment.MiddleCenter;
            public DataTypeParameter DataType = new DataTypeParameter(DatabaseServices.DataType.General, UnitType.Unitless);
            public string Style;
        }

        readonly List<CellRange> mergedRanges = new List<CellRange>();
        Cell[,] cells = new Cell[0, 0];

        public ObjectId TableStyle { get; set; }
        public CellRange SubSelection { get; set; }
        public int Rows { get { return cells.GetLength(0); } }
        public int Columns { get { return cells.GetLength(1); } }

        public void SetSize(int rows, int columns)
        {
            cells = new Cell[rows, columns];
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    cells[row, column] = new Cell { Style = row == 0 ? "_TITLE" : row == 1 ? "_HEADER" : "_DATA" };
                }
            }
        }

        public CellStates GetCellState(int row, int column) { return cells[row, column].State; }
        public void SetCellState(int row, int column, CellStates state) { cells[row, column].State = state; }
        public bool IsContentEditable(int row, int column) { return (GetCellState(row, column) & CellStates.ContentLocked) == 0; }
        public bool IsFormatEditable(int row, int column) { return (GetCellState(row, column) & CellStates.FormatLocked) == 0; }
        public int GetNumberOfContents(int row, int column) { return cells[row, column].Contents; }
        public Color BackgroundColor(int row, int column) { return cells[row, column].Background; }
        public void SetBackgroundColor(int row, int column, Color color) { cells[row, column].Background = color; }
        public CellAlignment Alignment(int row, int column) { return cells[row, column].Alignment; }
        public void SetAlignment(int row, int column, CellAlignment alignment) { cells[row, column].Alignment = alignment; }
        /// <summary>
        /// One data type is kept per cell and contentIndex is ignored here, while ZwCAD's tables
        /// keep a data type for each content of a cell.
        /// </summary>
        public DataTypeParameter GetDataType(int row, int column, int contentIndex) { return cells[row, column].DataType; }
        public void SetDataType(int row, int column, DataType dataType, UnitType unitType) { cells[row, column].DataType = new DataTypeParameter(dataType, unitType); }
        public string GetCellStyle(int row, int column) { return cells[row, column].Style; }
        public void SetCellStyle(int row, int column, string cellStyle) { cells[row, column].Style = cellStyle; }

        // Data links are not kept in this stand-in's drawings.
        public ObjectIdCollection GetDataLink(CellRange range) { return new ObjectIdCollection(); }

        public void MergeCells(CellRange range)
        {
            mergedRanges.Add(range.AsMerged());
        }

        // The merged range that holds the cell, or a range of -1s for a cell that is not merged.
        public CellRange GetMergeRange(int row, int column)
        {
            return mergedRanges.Find(r => r.Contains(row, column)) ?? new CellRange(-1, -1, -1, -1);
        }

        public bool CanInsertRow(int row) { return row >= 0 && row <= Rows; }
        public bool CanDeleteRows(int row, int count) { return row >= 0 && count > 0 && row + count <= Rows && count < Rows; }
        public bool CanInsertColumn(int column) { return column >= 0 && column <= Columns; }
        public bool CanDeleteColumns(int column, int count) { return column >= 0 && count > 0 && column + count <= Columns && count < Columns; }
    }
}
