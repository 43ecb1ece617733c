/*
 * Builds a closed, filled path outline from a bound width (values[0]) and height (values[1]): a
 * fixed-size tab at the top left whose edge curves down to a lower level, then a box with rounded
 * corners reaching the bottom right. The optional parameter sets that lower level, default 50;
 * segments run clockwise from the start point.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace SomeoneLikeMe
{
    class WidthHeight2PathData : IMultiValueConverter
    {
        public object Convert(object[] values,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Values of -1, which Xamarin.Forms reports before layout, return null; text that
                // does not parse throws into the catch, also giving null.
                if (values == null || values.Any(v => v == null || double.Parse(v.ToString()) == -1))
                    return null;

                // Subtracting 10 and adding the margin m back later keeps the outline 5 units
                // inside the bounds: for width 300 the right edge sits at x=295.
                double width = (double)values[0]-10;
                double height = (double)values[1]-10;
                double r = 10;
                double m = 5;
                double cd=(parameter == null) ?50:double.Parse(  parameter.ToString());//CurveStart drop

                /*PathFigure(StartPoint=10,100): konumlanma ve bittikten sonra kapatma işlemi sırasıyla yazdıklarımın bağlanması;*/
                var sp = new Point(r, m); var pg = new PathGeometry();
                var pf = new PathFigure() { StartPoint = sp, IsClosed = true, IsFilled = true };

                // The tab's top edge ends at a fixed x, whatever the width.
                pf.Segments.Add(new LineSegment(new Point(148, m)));//yatay çız

                pf.Segments.Add(new ArcSegment(new Point(155, r + m)
                   , new Size(r, r), 90, SweepDirection.Clockwise, false));

                // The curve has fixed control points at x 165 and 205 and ends at width-10 on the
                // lowered line, so with width 300 and drop 50 it ends at (280, 55).
                pf.Segments.Add(new BezierSegment(
                    new Point(165, cd+ m), 
                    new Point(205, cd+m), 
                    new Point(width - (r*1), cd +m)));


                pf.Segments.Add(new LineSegment(new Point(width - (r * 1)+m , cd+m)));//yatay çız

                // Top right corner, turning down onto the right edge at x=width+5.
                pf.Segments.Add(new ArcSegment(new Point(width + m, cd + r + m)
                   , new Size(r, r), 90, SweepDirection.Clockwise, false));

                // The right edge stops 10 above the bottom, which sits at height+5, e.g. 195 for a
                // bound height of 200.
                pf.Segments.Add(new LineSegment(new Point(width + m, height - (r * 1) + m)));

                pf.Segments.Add(new ArcSegment(new Point(width - (r * 1)+m, height + m)
                   , new Size(r, r), 90, SweepDirection.Clockwise, false));

                pf.Segments.Add(new LineSegment(new Point(r+ m,height + m)));//yatay çız

                pf.Segments.Add(new ArcSegment(new Point(0+m, height - (r * 1)+m)
                    , new Size(r, r), 90, SweepDirection.Clockwise, false));

                pf.Segments.Add(new LineSegment(new Point(0 + m, r + m)));

                // The last arc returns to the start point, which IsClosed also joins.
                pf.Segments.Add(new ArcSegment(sp
                   , new Size(r, r), 90, SweepDirection.Clockwise, false));

                pg.Figures.Add(pf);

                return pg;
            }
            catch (Exception) { }
            return null;
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
