/*
 * Shows a straight, thick line as a Windows Forms control clipped to the line's outline. Setting
 * Edges stores the two end points, derives length and angle, and calls redraw; setting Width
 * redraws with the new thickness. redraw computes the outline polygon in parent coordinates, moves
 * and resizes the control to the polygon's bounding box, then shifts the polygon into control
 * coordinates and assigns it as the clipping Region.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Common.Shapes
{
    public partial class Line : UserControl
    {
        public Line(float x1, float y1, float x2, float y2)
            : this(new PointF(x1, y1), new PointF(x2, y2))
        {}

        public Line() : this(new PointF(0, 0.5f), new PointF(100, 0.5f))
        {}


        public Line(PointF p1, PointF p2)
        {
            // InitializeComponent sets a fixed 603 by 161 size, so Edges must be assigned after it
            // for the bounds computed in redraw to take effect.
            InitializeComponent();

            Edges = new[] { p1, p2 };
        }

        /// <summary>
        /// The constructor replaces these initial values when it assigns Edges.
        /// </summary>
        float angle_ = 0;
        float length_ = 100;
        float width_ = 1;
        PointF edge1_ = new PointF(0, 0.5f);
        PointF edge2_ = new PointF(100, 0);

        /// <summary>
        /// This tilts the end offsets so the ends become pointed; changing it redraws nothing until
        /// Edges or Width is next set.
        /// </summary>
        public float RoundAngle = 0;

        public void Move(PointF p1, PointF p2)
        {
            Edges = new[] { p1, p2 };
        }

        public void Move(float x1, float y1, float x2, float y2)
        {
            Move(new PointF(x1, y1), new PointF(x2, y2));
        }

        public PointF[] Edges
        {
            // Returns a fresh array, so editing its elements does not move the line.
            get { return new[] { edge1_, edge2_ }; }
            set
            {
                // Only the first two elements are read.
                edge1_ = value[0];
                edge2_ = value[1];
                length_ = (float)Math.Sqrt((edge1_.X - edge2_.X) * (edge1_.X - edge2_.X) + (edge1_.Y - edge2_.Y) * (edge1_.Y - edge2_.Y));

                float dy = edge2_.Y - edge1_.Y;
                float dx = edge2_.X - edge1_.X; 

                //-PI/2, PI/2
                if (dx == 0)
                {
                    angle_ = (float)(Math.PI / 2.0);
                }
                else
                {
                    // Atan keeps the angle between -PI/2 and PI/2, which is enough because the two
                    // offsets at each end mirror each other about the line; a vertical line, or
                    // two equal points, uses PI/2.
                    angle_ = (float)Math.Atan(dy / dx);
                }

                redraw();
            }
        }

        public PointF Center
        {
            get { return new PointF((edge1_.X + edge2_.X) / 2, (edge1_.Y + edge2_.Y) / 2); }
        }

        public float Angle
        {
            get { return angle_; }
        }

        public float Length
        {
            get { return length_; }
        }

        public float Width
        {
            // This is the stroke thickness; redraw sets the control's own pixel width through
            // base.Width.
            get { return width_; }
            set
            {
                width_ = value;
                redraw();
            }
        }

        private void redraw()
        {
            //counter clockwise
            float p1X = (float)(edge1_.X + width_ / 2 * Math.Cos(Math.PI / 2 + angle_ - RoundAngle));
            float p1Y = (float)(edge1_.Y + width_ / 2 * Math.Sin(Math.PI / 2 + angle_ - RoundAngle));
            float p2X = (float)(edge1_.X + width_ / 2 * Math.Cos(-Math.PI / 2 + angle_ + RoundAngle));
            float p2Y = (float)(edge1_.Y + width_ / 2 * Math.Sin(-Math.PI / 2 + angle_ + RoundAngle));

            //counter clockwise
            float p3X = (float)(edge2_.X + width_ / 2 * Math.Cos(-Math.PI / 2 + angle_ - RoundAngle));
            float p3Y = (float)(edge2_.Y + width_ / 2 * Math.Sin(-Math.PI / 2 + angle_ - RoundAngle));
            float p4X = (float)(edge2_.X + width_ / 2 * Math.Cos(Math.PI / 2 + angle_ + RoundAngle));
            float p4Y = (float)(edge2_.Y + width_ / 2 * Math.Sin(Math.PI / 2 + angle_ + RoundAngle));


            // For the default line (0,0.5)-(100,0.5) with width 1 and RoundAngle 0, the angle is
            // 0, giving p1 (0,1), p2 (0,0), p3 (100,0) and p4 (100,1), so the control becomes 100
            // by 1 at (0,0).
            List<PointF> points = new List<PointF>(new[] {
                new PointF(p1X, p1Y), new PointF(p2X, p2Y), new PointF(p3X, p3Y), new PointF(p4X, p4Y)
            });

            if (RoundAngle != 0)
            {
                // With a nonzero RoundAngle, each end point is inserted between its two offset
                // corners, giving the six-point order p1, edge1, p2, p3, edge2, p4.
                points.Insert(1, edge1_);
                points.Insert(points.Count - 1, edge2_);
            }

            // Seeding the bounds with edge1_ never widens the box: it is the midpoint of p1 and p2
            // when RoundAngle is 0, and a polygon point otherwise.
            float minX = edge1_.X;
            float maxX = edge1_.X;
            float minY = edge1_.Y;
            float maxY = edge1_.Y;
            foreach (var p in points)
            {
                minX = Math.Min(p.X, minX);
                maxX = Math.Max(p.X, maxX);
                minY = Math.Min(p.Y, minY);
                maxY = Math.Max(p.Y, maxY);
            }

            // The int casts truncate, so an outline 1.5 units wide gives a control 1 pixel wide.
            base.Width = (int)(maxX - minX);
            this.Height = (int)(maxY - minY);
            this.Left = (int) minX ;
            this.Top = (int) minY ;

         

            // create a graphics path with the polygon
            var path = new GraphicsPath(FillMode.Winding);
            var pointsArray = points.ToArray();
            for (var i = 0; i < pointsArray.Length; i++)
            {
                // Subtracting the box corner moves the points into control coordinates, because
                // Region is measured from the control's top-left corner.
                pointsArray[i].X = pointsArray[i].X - minX;
                pointsArray[i].Y = pointsArray[i].Y - minY;
            }
            
            path.AddPolygon(pointsArray);

            // create a region with a generated path
            Region = new Region(path);
            path.Dispose();
        }
    }
}
