/*
 * Tests for the Line shape: one checks how its bounds, angle, length and center follow its end
 * points, width and round angle, and the other checks the line once it is placed on a shown form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common.Shapes;
using Xunit;

namespace Common.Tests
{
    public class LineTests
    {
        [Fact]
        public void BoundsFollowThePointsAndWidth()
        {
            // Corners (0,1), (0,0), (100,0) and (100,1).
            var line = new Line();
            Assert.Equal(new Rectangle(0, 0, 100, 1), line.Bounds);
            Assert.True(line.Region.IsVisible(50f, 0.5f));

            // From (10,10) to (10,60) gives dx 0 and dy 50, so the angle is pi/2, the length is 50
            // and the center is the midpoint (10,35).
            line.Move(10, 10, 10, 60);
            Assert.Equal((float)(Math.PI / 2), line.Angle);
            Assert.Equal(50f, line.Length);
            Assert.Equal(new PointF(10, 35), line.Center);
            Assert.Equal(new Rectangle(9, 10, 1, 50), line.Bounds);

            line.Width = 10;
            // With width 10 the bounds span x from 5 to 15, which is five pixels on each side of x
            // = 10.
            Assert.Equal(new Rectangle(5, 10, 10, 50), line.Bounds);

            // A round angle applies on the next redraw only.
            line.RoundAngle = 0.3f;
            Assert.Equal(new Rectangle(5, 10, 10, 50), line.Bounds);
            // Setting the width again, even to the same value, is what makes the round angle show
            // up in the bounds.
            line.Width = 10;
            Assert.Equal(new Rectangle(5, 10, 9, 50), line.Bounds);
        }

        [Fact]
        public void LineIsShownInAForm()
        {
            using (var form = new Form())
            {
                var line = new Line(new PointF(10, 20), new PointF(110, 20));
                form.Controls.Add(line);
                form.Show();
                // Processes pending window messages so the form has handled its show before
                // Visible is checked.
                Application.DoEvents();
                Assert.True(line.Visible);
                Assert.Equal(new Rectangle(10, 19, 100, 1), line.Bounds);
            }
        }
    }
}
