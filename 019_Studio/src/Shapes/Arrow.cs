/*
 * Draws a polyline arrow as an Avalonia control: a body through Points with each interior corner
 * rounded by an arc, a head at the last point, an optional dotted stretch at the start, and a
 * wider transparent copy of the body drawn with MouseCaptureStrokeThickness. The path figures and
 * geometries are built on the first Render and kept in fields; each later Render or Update only
 * rewrites their coordinates through ConfigureSegments. RecreateArrowBodyPathFigureSegments fixes
 * the segment layout that ConfigureArrowBody indexes into, so Update has to be called whenever the
 * number of points changes. Update also resizes the control to the points' extent and requests a
 * redraw.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UI;

namespace Studio.Shapes;

public sealed class Arrow : Control
{
    /// <summary>
    /// Angle in degrees between each side of the head and the body line; ConfigureArrowHead passes
    /// it once as plus and once as minus.
    /// </summary>
    public static readonly StyledProperty<float> ArrowHeadAngleProperty =
        AvaloniaProperty.Register<Arrow, float>(nameof(ArrowHeadAngle), 30f);

    /// <summary>
    /// Used three ways: as the length of the head's sides, as the distance the body is shortened
    /// before the tip, and as an amount taken off every leg when the corner radius is clamped.
    /// </summary>
    public static readonly StyledProperty<float> ArrowHeadLengthProperty =
        AvaloniaProperty.Register<Arrow, float>(nameof(ArrowHeadLength), 9f);

    /// <summary>
    /// Distance from the tip to the head's middle point on the body line, passed to GetCirclePoint
    /// with no angle offset.
    /// </summary>
    public static readonly StyledProperty<float> ArrowHeadThicknessProperty =
        AvaloniaProperty.Register<Arrow, float>(nameof(ArrowHeadThickness), 8f);

    /// <summary>
    /// Read as control-space coordinates. RecreateArrowBodyPathFigureSegments may remove interior
    /// points from this list in place, so the caller's list object is shortened too.
    /// </summary>
    public static readonly StyledProperty<List<Vector2>?> PointsProperty =
        AvaloniaProperty.Register<Arrow, List<Vector2>?>(nameof(Points));

    public static readonly StyledProperty<bool> IsShowedProperty =
        AvaloniaProperty.Register<Arrow, bool>(nameof(IsShowed));

    public static readonly StyledProperty<Brush?> FillProperty =
        AvaloniaProperty.Register<Arrow, Brush?>(nameof(Fill));

    public static readonly StyledProperty<Brush?> StrokeProperty =
        AvaloniaProperty.Register<Arrow, Brush?>(nameof(Stroke));

    /// <summary>
    /// Also sets the dot size: DotsThickness is 1.5 times this value.
    /// </summary>
    public static readonly StyledProperty<float> StrokeThicknessProperty =
        AvaloniaProperty.Register<Arrow, float>(nameof(StrokeThickness), 1f);

    /// <summary>
    /// An upper bound only; each corner is clamped to half of its shorter leg after ArrowHeadLength
    /// is taken off.
    /// </summary>
    public static readonly StyledProperty<float> CornerRadiusProperty =
        AvaloniaProperty.Register<Arrow, float>(nameof(CornerRadius), 50f);

    /// <summary>
    /// Draws the start of the body as dots and gives the solid pen round caps.
    /// </summary>
    public static readonly StyledProperty<bool> IsClippedAtStartProperty =
        AvaloniaProperty.Register<Arrow, bool>(nameof(IsClippedAtStart));

    public static readonly StyledProperty<bool> IsClippedAtEndProperty =
        AvaloniaProperty.Register<Arrow, bool>(nameof(IsClippedAtEnd));

    public static readonly StyledProperty<string> DescriptionProperty =
        AvaloniaProperty.Register<Arrow, string>(nameof(Description), string.Empty);

    public static readonly StyledProperty<bool> IsHighlightedProperty =
        AvaloniaProperty.Register<Arrow, bool>(nameof(IsHighlighted));

    public static readonly StyledProperty<bool> IsDottedProperty =
        AvaloniaProperty.Register<Arrow, bool>(nameof(IsDotted));

    /// <summary>
    /// When the first and last points are this close on the Y axis, all interior points are dropped
    /// and the arrow becomes straight; a value of zero or less turns this off.
    /// </summary>
    public static readonly StyledProperty<float> MinimalStartEndPointsYAxisDistanceProperty =
        AvaloniaProperty.Register<Arrow, float>(nameof(MinimalStartEndPointsYAxisDistance), 10f);

    public static readonly StyledProperty<float> MouseCaptureStrokeThicknessProperty =
        AvaloniaProperty.Register<Arrow, float>(nameof(MouseCaptureStrokeThickness), 12f);

    /// <summary>
    /// Body and head are separate geometries because the body may be drawn with a dotted pen while
    /// the head always uses the solid pen.
    /// </summary>
    private readonly PathGeometry _mainArrowBodyPathGeometry;
    private readonly PathGeometry _mainArrowHeadPathGeometry;
    private readonly PathFigure _mainArrowBodyPathFigure;
    private readonly PathFigure _mainArrowHeadPathFigure;
    /// <summary>
    /// The three head segments are created once and kept; ConfigureArrowHead only moves their
    /// points.
    /// </summary>
    private readonly LineSegment _mainArrowHeadLineSegment1;
    private readonly LineSegment _mainArrowHeadLineSegment2;
    private readonly LineSegment _mainArrowHeadLineSegment3;

    /// <summary>
    /// Follows the same segments as the main body but keeps the original start point, so it still
    /// covers the dotted start.
    /// </summary>
    private readonly PathGeometry _backgroundPathGeometry;
    private readonly PathFigure _backgroundArrowBodyPathFigure;

    private readonly PathGeometry _dotsAtStartPathGeometry;
    private readonly PathFigure _dotsAtStartPathFigure;

    /// <summary>
    /// Set by the Generate methods. ConfigureSegments checks them so that an Update before the
    /// first Render does not touch figures that have no segments yet.
    /// </summary>
    private bool _isMainGeometryGenerated;
    private bool _isBackgroundGeometryGenerated;
    private bool _isDotsAtStartGeometryGenerated;

    /// <summary>
    /// Only these properties trigger a redraw by themselves. Changes to Points, CornerRadius,
    /// IsDotted or MinimalStartEndPointsYAxisDistance are picked up by the next Render or by
    /// calling Update.
    /// </summary>
    static Arrow()
    {
        AffectsRender<Arrow>(ArrowHeadAngleProperty);
        AffectsRender<Arrow>(ArrowHeadLengthProperty);
        AffectsRender<Arrow>(ArrowHeadThicknessProperty);
        AffectsRender<Arrow>(IsShowedProperty);
        AffectsRender<Arrow>(FillProperty);
        AffectsRender<Arrow>(StrokeProperty);
        AffectsRender<Arrow>(StrokeThicknessProperty);
        AffectsRender<Arrow>(IsClippedAtStartProperty);
        AffectsRender<Arrow>(IsClippedAtEndProperty);
        AffectsRender<Arrow>(MouseCaptureStrokeThicknessProperty);
    }

    public Arrow()
    {
        _mainArrowBodyPathGeometry = new PathGeometry();
        _mainArrowHeadPathGeometry = new PathGeometry();
        _mainArrowBodyPathFigure = new PathFigure();
        _mainArrowHeadPathFigure = new PathFigure();
        _mainArrowHeadLineSegment1 = new LineSegment();
        _mainArrowHeadLineSegment2 = new LineSegment();
        _mainArrowHeadLineSegment3 = new LineSegment();

        _backgroundPathGeometry = new PathGeometry();
        _backgroundArrowBodyPathFigure = new PathFigure();

        _dotsAtStartPathGeometry = new PathGeometry();
        _dotsAtStartPathFigure = new PathFigure();
        // Each instance gets its own empty list; Render and Update do nothing until it holds at
        // least two points.
        Points = new List<Vector2>();
    }

    public float ArrowHeadAngle
    {
        get => GetValue(ArrowHeadAngleProperty);
        set => SetValue(ArrowHeadAngleProperty, value);
    }

    public float ArrowHeadLength
    {
        get => GetValue(ArrowHeadLengthProperty);
        set => SetValue(ArrowHeadLengthProperty, value);
    }

    public float ArrowHeadThickness
    {
        get => GetValue(ArrowHeadThicknessProperty);
        set => SetValue(ArrowHeadThicknessProperty, value);
    }

    public List<Vector2>? Points
    {
        get => GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    public bool IsShowed
    {
        get => GetValue(IsShowedProperty);
        set => SetValue(IsShowedProperty, value);
    }

    public Brush? Fill
    {
        get => GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public Brush? Stroke
    {
        get => GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    public float StrokeThickness
    {
        get => GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public float CornerRadius
    {
        get => GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public bool IsClippedAtStart
    {
        get => GetValue(IsClippedAtStartProperty);
        set => SetValue(IsClippedAtStartProperty, value);
    }

    public bool IsClippedAtEnd
    {
        get => GetValue(IsClippedAtEndProperty);
        set => SetValue(IsClippedAtEndProperty, value);
    }

    public string Description
    {
        get => GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public bool IsHighlighted
    {
        get => GetValue(IsHighlightedProperty);
        set => SetValue(IsHighlightedProperty, value);
    }

    public bool IsDotted
    {
        get => GetValue(IsDottedProperty);
        set => SetValue(IsDottedProperty, value);
    }

    public float MinimalStartEndPointsYAxisDistance
    {
        get => GetValue(MinimalStartEndPointsYAxisDistanceProperty);
        set => SetValue(MinimalStartEndPointsYAxisDistanceProperty, value);
    }

    public float MouseCaptureStrokeThickness
    {
        get => GetValue(MouseCaptureStrokeThicknessProperty);
        set => SetValue(MouseCaptureStrokeThicknessProperty, value);
    }

    /// <summary>
    /// Example: StrokeThickness 2 gives dots 3 wide and a dotted start stretch of 21.
    /// </summary>
    private float DotsThickness => StrokeThickness * 1.5f;

    private float DottedLineLength => DotsThickness * 7f;

    /// <summary>
    /// Draws, in order: the transparent background, the body, the head, and then the start dots, so
    /// later layers paint over earlier ones.
    /// </summary>
    public override void Render(DrawingContext drawingContext)
    {
        if (Points == null || Points.Count < 2)
        {
            return;
        }

        // The three generation steps run once per instance. The segment layout they build matches
        // the point count at that moment.
        if (!_isMainGeometryGenerated)
        {
            GenerateMainGeometry();
        }

        if (!_isBackgroundGeometryGenerated)
        {
            GenerateBackgroundGeometry();
        }

        if (!_isDotsAtStartGeometryGenerated)
        {
            GenerateDotsAtStartGeometry();
        }

        // Runs on every render, so new property values such as ArrowHeadAngle or IsShowed take
        // effect without rebuilding the geometry.
        ConfigureSegments();

        var pen = new Pen(Stroke, StrokeThickness) { LineCap = IsClippedAtStart ? PenLineCap.Round : PenLineCap.Flat };

        // Transparent, yet wider than the visible stroke, so it spans a broader band around the
        // body than the line that is drawn.
        var backgroundLinePen =
            new Pen(Brushes.Transparent, MouseCaptureStrokeThickness) { LineCap = PenLineCap.Round };

        drawingContext.DrawGeometry(Brushes.Transparent, backgroundLinePen, _backgroundPathGeometry);

        if (IsDotted)
        {
            var dottedPen = new Pen(Stroke, DotsThickness)
            {
                DashStyle = DashStyle.Dot,
                LineCap = PenLineCap.Round
            };
            drawingContext.DrawGeometry(Fill, dottedPen, _mainArrowBodyPathGeometry);
        }
        else
        {
            drawingContext.DrawGeometry(Fill, pen, _mainArrowBodyPathGeometry);
        }

        // The head ignores IsDotted and always uses the solid pen.
        drawingContext.DrawGeometry(Fill, pen, _mainArrowHeadPathGeometry);

        if (IsClippedAtStart)
        {
            var pen1 = new Pen(Stroke, DotsThickness)
            {
                DashStyle = DashStyle.Dot,
                LineCap = PenLineCap.Round
            };
            drawingContext.DrawGeometry(Fill, pen1, _dotsAtStartPathGeometry);
        }
    }

    /// <summary>
    /// Call this after Points changes, above all when the count changes. It rebuilds the segment
    /// layout before configuring, because ConfigureArrowBody casts segments by index.
    /// </summary>
    public void Update()
    {
        if (Points == null || Points.Count < 2)
        {
            return;
        }

        RecreateArrowBodyPathFigureSegments();
        ConfigureSegments();
        UpdateSize();
        InvalidateVisual();
    }

    /// <summary>
    /// The body must be configured before the dots, because ConfigureDotsAtStart reads the body's
    /// first segment and then moves the body's start point forward.
    /// </summary>
    private void ConfigureSegments()
    {
        if (_isMainGeometryGenerated && _isBackgroundGeometryGenerated)
        {
            ConfigureArrowBody();
            ConfigureArrowHead();
        }

        if (IsClippedAtStart && _isDotsAtStartGeometryGenerated)
        {
            ConfigureDotsAtStart();
        }
    }

    private void GenerateMainGeometry()
    {
        _mainArrowBodyPathGeometry.Figures = new PathFigures();
        _mainArrowHeadPathGeometry.Figures = new PathFigures();

        // Body and background receive their segment collections here and again in
        // GenerateBackgroundGeometry; the second call only replaces them with an identical layout.
        RecreateArrowBodyPathFigureSegments();

        _mainArrowHeadPathFigure.Segments = new PathSegments();
        _mainArrowHeadPathFigure.Segments.Add(_mainArrowHeadLineSegment1);
        _mainArrowHeadPathFigure.Segments.Add(_mainArrowHeadLineSegment2);
        _mainArrowHeadPathFigure.Segments.Add(_mainArrowHeadLineSegment3);

        _mainArrowBodyPathGeometry.Figures.Add(_mainArrowBodyPathFigure);
        _mainArrowHeadPathGeometry.Figures.Add(_mainArrowHeadPathFigure);

        // The body is an open polyline that is stroked only, while the head is a closed, filled
        // triangle-like shape.
        _mainArrowBodyPathFigure.IsClosed = false;
        _mainArrowBodyPathFigure.IsFilled = false;
        _mainArrowHeadPathFigure.IsClosed = true;
        _mainArrowHeadPathFigure.IsFilled = true;

        _isMainGeometryGenerated = true;
    }

    private void GenerateBackgroundGeometry()
    {
        _backgroundPathGeometry.Figures = new PathFigures();

        RecreateArrowBodyPathFigureSegments();

        _backgroundPathGeometry.Figures.Add(_backgroundArrowBodyPathFigure);

        _backgroundArrowBodyPathFigure.IsClosed = false;
        _backgroundArrowBodyPathFigure.IsFilled = false;

        _isBackgroundGeometryGenerated = true;
    }

    private void GenerateDotsAtStartGeometry()
    {
        _dotsAtStartPathGeometry.Figures = new PathFigures();

        RecreateDotsAtStartPathFigureSegments();

        _dotsAtStartPathGeometry.Figures.Add(_dotsAtStartPathFigure);

        _dotsAtStartPathFigure.IsClosed = false;
        _dotsAtStartPathFigure.IsFilled = false;

        _isDotsAtStartGeometryGenerated = true;
    }

    /// <summary>
    /// Builds one line segment for two points. For n greater than two it builds a line followed by
    /// an arc and a line for each interior point, 2n−3 in all; for example, 4 points give line,
    /// arc, line, arc, line.
    /// </summary>
    private void RecreateArrowBodyPathFigureSegments()
    {
        _mainArrowBodyPathFigure.Segments = new PathSegments();
        _backgroundArrowBodyPathFigure.Segments = new PathSegments();

        // With Points[0].Y at 100 and the last Y at 105 and the default limit of 10, the gap of 5
        // is within the limit, so every middle point is removed and only the first and last
        // remain.
        if (Points!.Count > 2 && MinimalStartEndPointsYAxisDistance > 0)
        {
            var startPoint = Points[0].Y;
            var endPoint = Points[Points.Count - 1].Y;

            if (Math.Abs(startPoint - endPoint) <= MinimalStartEndPointsYAxisDistance)
            {
                while (Points.Count > 2)
                {
                    Points.RemoveAt(1);
                }
            }
        }

        if (Points.Count == 2)
        {
            // With exactly two points this loop runs once.
            for (int i = 0; i < Points.Count - 1; i++)
            {
                _mainArrowBodyPathFigure.Segments.Add(new LineSegment());
                _backgroundArrowBodyPathFigure.Segments.Add(new LineSegment());
            }

            return;
        }

        if (Points.Count > 2)
        {
            _mainArrowBodyPathFigure.Segments.Add(new LineSegment());
            _backgroundArrowBodyPathFigure.Segments.Add(new LineSegment());

            for (int i = 1; i < Points.Count - 1; i++)
            {
                _mainArrowBodyPathFigure.Segments.Add(new ArcSegment());
                _backgroundArrowBodyPathFigure.Segments.Add(new ArcSegment());

                _mainArrowBodyPathFigure.Segments.Add(new LineSegment());
                _backgroundArrowBodyPathFigure.Segments.Add(new LineSegment());
            }
        }
    }

    private void RecreateDotsAtStartPathFigureSegments()
    {
        _dotsAtStartPathFigure.Segments = new PathSegments();
        _dotsAtStartPathFigure.Segments.Add(new LineSegment());
    }

    /// <summary>
    /// Writes coordinates into the segments laid out by RecreateArrowBodyPathFigureSegments. Line
    /// segments sit at even indexes and arcs at odd indexes, with the last line at the end.
    /// </summary>
    private void ConfigureArrowBody()
    {
        if (Points == null || Points.Count < 2)
        {
            return;
        }
        
        Vector2 firstPoint;
            
        // When the body is dotted, the start is moved half a dot width along the first leg, using
        // the same helper and direction flag that the rounded corners use.
        if (IsDotted)
        {
            firstPoint = GeometryHelper.GetNewPointForShortenedLine(Points[0], Points[1], DotsThickness / 2f, true);
        }
        else
        {
            firstPoint = Points[0];
        }
            
        _mainArrowBodyPathFigure.StartPoint = firstPoint.ToAvaloniaPoint();
        _backgroundArrowBodyPathFigure.StartPoint = firstPoint.ToAvaloniaPoint();
       
        // The body ends at the point derived from the last leg and ArrowHeadLength, where the head
        // takes over.
        var lastPointCorrected = GeometryHelper.GetNewPointForShortenedLine(Points[Points.Count - 2], 
            Points[Points.Count - 1], ArrowHeadLength, false);

        if (Points.Count == 2)
        {
            ((LineSegment)_mainArrowBodyPathFigure.Segments![0]!).Point = lastPointCorrected.ToAvaloniaPoint();
            ((LineSegment)_backgroundArrowBodyPathFigure.Segments![0]!).Point = lastPointCorrected.ToAvaloniaPoint();
            return;
        }

        if (Points.Count > 2)
        {
            int i = 0;

            // One pass for each interior corner. Points[j + 1] is the corner that is rounded
            // between the incoming leg (p1 to p2) and the outgoing leg (p3 to p4).
            for (int j = 0, atTo = Points.Count - 2; j < atTo; j++)
            {
                var p1 = Points[j];
                var p2 = Points[j + 1];
                // p2 and p3 are the same corner point, taken as the end of one leg and the start
                // of the next.
                var p3 = Points[j + 1];
                var p4 = Points[j + 2];
                var cornerRadius = CornerRadius;
                // Example: legs of 100 and 40 with ArrowHeadLength 9 give 91 and 31. Half the
                // shorter is 15.5, so the default CornerRadius of 50 becomes 15.5.
                var distP1P2 = Vector2.Subtract(p1, p2).Length() - ArrowHeadLength;
                var distP3P4 = Vector2.Subtract(p3, p4).Length() - ArrowHeadLength;
                var minLength = distP1P2 < distP3P4 ? distP1P2 : distP3P4;
                minLength /= 2;

                if (cornerRadius > minLength)
                {
                    cornerRadius = minLength;
                }

                // This goes negative when a leg is shorter than ArrowHeadLength; a zero radius
                // then gives a sharp corner.
                if (cornerRadius < 0)
                {
                    cornerRadius = 0;
                }

                // The line ends cornerRadius short of the corner, where the arc begins.
                var pointBetweenP1AndP2 = GeometryHelper.GetNewPointForShortenedLine(Points[j], Points[j + 1], cornerRadius, false);

                ((LineSegment)_mainArrowBodyPathFigure.Segments![i]!).Point = pointBetweenP1AndP2.ToAvaloniaPoint();
                ((LineSegment)_backgroundArrowBodyPathFigure.Segments![i]!).Point = pointBetweenP1AndP2.ToAvaloniaPoint();

                var pathArcSegment = (ArcSegment)_mainArrowBodyPathFigure.Segments[i + 1]!;
                SetupArcSegmentAsRoundedCorner(p1, p2, p3, p4, cornerRadius, ref pathArcSegment);
                pathArcSegment = (ArcSegment)_backgroundArrowBodyPathFigure.Segments[i + 1]!;
                SetupArcSegmentAsRoundedCorner(p1, p2, p3, p4, cornerRadius, ref pathArcSegment);

                // Moves past the line and arc just written, so that i ends on the index of the
                // final line segment.
                i += 2;
            }

            // The final line runs from the last arc to the shortened end, not to the last point.
            var lastLineIndex = _mainArrowBodyPathFigure.Segments.Count - 1;
            var lastLine = (LineSegment)_mainArrowBodyPathFigure.Segments![lastLineIndex]!;
            lastLine.Point = lastPointCorrected.ToAvaloniaPoint();
            
            var lastLineBackgroundIndex = _backgroundArrowBodyPathFigure.Segments.Count - 1;
            var lastLineBackground = (LineSegment)_backgroundArrowBodyPathFigure.Segments![lastLineBackgroundIndex]!;
            lastLineBackground.Point = lastPointCorrected.ToAvaloniaPoint();
        }
    }

    /// <summary>
    /// Ends the arc at a point cornerRadius along the outgoing leg. Its size comes from the half
    /// angle between the legs, and its sweep direction from the sign of that angle.
    /// </summary>
    private void SetupArcSegmentAsRoundedCorner(Vector2 line1Point1, Vector2 line1Point2, Vector2 line2Point1,
        Vector2 line2Point2, float cornerRadius, ref ArcSegment arcSegment)
    {
        var newP2P3 = GeometryHelper.GetNewPointForShortenedLine(line2Point1, line2Point2, cornerRadius, true);

        var angle = GeometryHelper.AngleBetween2Lines(line1Point1, line1Point2, line2Point1, line2Point2);
        var sweepDirection = SweepDirection.Clockwise;

        // A negative angle means the turn goes the other way. The magnitude is kept and the sweep
        // direction is flipped to match.
        if (angle < 0)
        {
            angle *= -1;
            sweepDirection = SweepDirection.CounterClockwise;
        }

        //Get the length of the two sides of isosceles triangle and use it as radii of the arc segment

        var triangleSide =
            GeometryHelper.GetTriangleSide(angle / 2, 90, cornerRadius);
        // A negative result would give an invalid arc size, so it is clamped to zero and the
        // corner becomes a sharp bend. So is an infinite one: legs that go straight on (angle 0)
        // have no corner to round, and an infinite arc would keep the whole body from drawing.
        if (triangleSide < 0 || !float.IsFinite(triangleSide)) triangleSide = 0;

        // Both radii are equal, so the arc is circular.
        var size = new Size(triangleSide, triangleSide);

        arcSegment.Point = newP2P3.ToAvaloniaPoint();
        arcSegment.Size = size;
        arcSegment.SweepDirection = sweepDirection;
    }

    private void ConfigureArrowHead()
    {
        if (Points == null || Points.Count < 2)
        {
            return;
        }

        // lineCenter is the tip (the last point), and lineEnd is the point before it.
        var lineCenter = Points[Points.Count - 1];
        var lineEnd = Points[Points.Count - 2];

        var lineAngleDegrees = GetLineAngleDegrees(lineCenter, lineEnd);

        // With IsShowed false the head figure is neither filled nor closed. It is still stroked as
        // an open path through the same three points.
        _mainArrowHeadPathFigure.IsFilled = IsShowed;
        _mainArrowHeadPathFigure.IsClosed = IsShowed;
        _mainArrowHeadPathFigure.StartPoint = Points[Points.Count - 1].ToAvaloniaPoint();
        // Side point, middle point, then the other side point, all placed around the tip relative
        // to the direction back along the last leg.
        _mainArrowHeadLineSegment1.Point = GeometryHelper.GetCirclePoint(lineAngleDegrees, ArrowHeadAngle,
            ArrowHeadLength, ArrowHeadLength, _mainArrowHeadPathFigure.StartPoint.ToVector2()).ToAvaloniaPoint();
        _mainArrowHeadLineSegment2.Point = GeometryHelper.GetCirclePoint(lineAngleDegrees, 0, ArrowHeadThickness, ArrowHeadThickness,
            _mainArrowHeadPathFigure.StartPoint.ToVector2()).ToAvaloniaPoint();
        _mainArrowHeadLineSegment3.Point = GeometryHelper.GetCirclePoint(lineAngleDegrees, -ArrowHeadAngle,
            ArrowHeadLength, ArrowHeadLength, _mainArrowHeadPathFigure.StartPoint.ToVector2()).ToAvaloniaPoint();
    }

    /// <summary>
    /// MathF.Atan2(0, 0) is 0, so the result is the direction, in degrees, of the vector from
    /// lineCenter to lineEnd.
    /// </summary>
    private float GetLineAngleDegrees(Vector2 lineCenter, Vector2 lineEnd)
    {
        var lineToPoint = lineEnd - lineCenter;
        var lineToPointCenter = new Vector2(0, 0);

        return GeometryHelper.ConvertToDegrees(MathF.Atan2(lineToPoint.Y, lineToPoint.X) -
            MathF.Atan2(lineToPointCenter.Y, lineToPointCenter.X));
    }

    /// <summary>
    /// A dotted body already looks dotted along its whole length, so no separate dotted start is
    /// configured in that case.
    /// </summary>
    private void ConfigureDotsAtStart()
    {
        if (IsDotted)
        {
            return;
        }

        // Example: StrokeThickness 1 gives DotsThickness 1.5 and a stretch of 10.5, which shrinks
        // to the first segment's length when that is shorter.
        var dottedLineLength = DottedLineLength;
        
        var bodyFirstSegmentLine = (LineSegment)_mainArrowBodyPathFigure.Segments![0]!;
        var distance = Vector2.Subtract(_mainArrowBodyPathFigure.StartPoint.ToVector2(), 
            bodyFirstSegmentLine.Point.ToVector2()).Length();

        if (dottedLineLength > distance)
        {
            dottedLineLength = distance;
        }
        
        // Get second point
        var dotLine2 = GeometryHelper.GetNewPointForShortenedLine(
            _mainArrowBodyPathFigure.StartPoint.ToVector2(),
            bodyFirstSegmentLine.Point.ToVector2(), dottedLineLength, true);
        
        // Get first and second point
        _dotsAtStartPathFigure.StartPoint = GeometryHelper.GetNewPointForShortenedLine(
                _mainArrowBodyPathFigure.StartPoint.ToVector2(),
                dotLine2, DotsThickness / 2f + DotsThickness, true).ToAvaloniaPoint();
        
        // The dots run from a point 1.5 dot widths in from the start up to dotLine2.
        var dptsLineFirstSegment = (LineSegment)_dotsAtStartPathFigure.Segments![0]!;
        dptsLineFirstSegment.Point = dotLine2.ToAvaloniaPoint();

        // The solid body now starts where the dots end. The background keeps its own start point,
        // so the background still covers the dotted part.
        _mainArrowBodyPathFigure.StartPoint = dotLine2.ToAvaloniaPoint();
        _dotsAtStartPathFigure.IsFilled = IsShowed;
    }

    /// <summary>
    /// Width and height reach from the origin to the largest X and Y among the points. Example:
    /// points (10, 5) and (80, 40) give 80 by 40.
    /// </summary>
    private void UpdateSize()
    {
        Width = Math.Max(0, Points!.Max(p => p.X));
        Height = Math.Max(0, Points.Max(p => p.Y));
    }
}
