/*
 * Draws a diagram of two or three components and the signal links between them on a SkiaSharp
 * canvas hosted in a one-row Grid. The constructor stores the component list and builds layout
 * tables keyed by how many components there are. On each paint, ConfigureRects recomputes the
 * static layout rectangles from the surface width and the first component's image size. Arcs, with
 * a labelled circle for each connection, are drawn first, and the component images and names are
 * drawn over them. The row height is then set from the computed geometry. Because the rectangles
 * are static, every instance reads and overwrites the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Forms9Patch;
using System.Threading;
using ZalleDex.Service;
using ZalleDex.Service.BusinessObjects;
using Image = Xamarin.Forms.Image;
using ImageSource = Xamarin.Forms.ImageSource;

namespace ZalleDex.Controls.ConnectionsGraph
{
    public class ConnectionsGraph : Grid
    {
        static ConnectionsGraph()
        {
            // The Weak style uses zero-length dashes spaced 25 units apart; with the round cap
            // DrawArc applies off RF networks, these render as dots. Bad and None share plain red.
            _arcStyle = new Dictionary<ConnectionStrength, Tuple<SKColor, SKPathEffect>>()
            {
                { ConnectionStrength.Good, new Tuple<SKColor, SKPathEffect>(new SKColor(62, 174, 42), null)},
                { ConnectionStrength.Weak, new Tuple<SKColor, SKPathEffect>(new SKColor(242, 145, 0), SKPathEffect.CreateDash(new float[] { 0, 25}, 0))},
                { ConnectionStrength.Bad, new Tuple<SKColor, SKPathEffect>(SKColors.Red, null) },
                { ConnectionStrength.None, new Tuple<SKColor, SKPathEffect>(SKColors.Red, null) }
            };
            // Angles are in degrees, measured clockwise from the positive x axis because y grows
            // downward. ArcTop (180, sweep 180) runs from the left point over the top to the right
            // point, ArcBottom (0, 180) covers the lower half, and each SemiArc covers one
            // quarter, e.g. SemiArcBottomLeft spans 90 to 180.
            _arcAngles = new Dictionary<ArcPosition, ArcAngles>()
            {
                { ArcPosition.ArcTop,               new ArcAngles(180.0f, 180.0f) },
                { ArcPosition.ArcLeft,              new ArcAngles(90.0f,  180.0f) },
                { ArcPosition.ArcRight,             new ArcAngles(-90.0f, 180.0f) },
                { ArcPosition.ArcBottom,            new ArcAngles(0.0f,   180.0f) },
                { ArcPosition.SemiArcTopLeft,       new ArcAngles(180.0f, 90.0f)  },
                { ArcPosition.SemiArcTopRight,      new ArcAngles(-90.0f, 90.0f)  },
                { ArcPosition.SemiArcBottomLeft,    new ArcAngles(90.0f,  90.0f)  },
                { ArcPosition.SemiArcBottomRight,   new ArcAngles(0.0f,   90.0f)  },
            };
            // Gives the point on each arc where its circle and label sit: the apex for half arcs,
            // and for quarter arcs a point 30° off the horizontal. For a 200-wide rect the offsets
            // are 86.6 and 50, so SemiArcBottomLeft gets (MidX-86.6, MidY+50), which lies at 150°,
            // inside its 90–180 sweep.
            _circlePositions = new Dictionary<ArcPosition, Func<SKRect, SKPoint>>()
            {
                { ArcPosition.ArcTop,               rect => new SKPoint(rect.MidX,                              rect.Top) },
                { ArcPosition.ArcLeft,              rect => new SKPoint(rect.Left,                              rect.MidY) },
                { ArcPosition.ArcRight,             rect => new SKPoint(rect.Right,                             rect.MidY) },
                { ArcPosition.ArcBottom,            rect => new SKPoint(rect.MidX,                              rect.Bottom) },
                { ArcPosition.SemiArcTopLeft,       rect => new SKPoint(rect.MidX - X60Degrees(rect),           rect.MidY - Y60Degrees(rect)) },
                { ArcPosition.SemiArcTopRight,      rect => new SKPoint(rect.MidX + X60Degrees(rect),           rect.MidY - Y60Degrees(rect)) },
                { ArcPosition.SemiArcBottomLeft,    rect => new SKPoint(rect.MidX - X60Degrees(rect),           rect.MidY + Y60Degrees(rect)) },
                { ArcPosition.SemiArcBottomRight,   rect => new SKPoint(rect.MidX + X60Degrees(rect),           rect.MidY + Y60Degrees(rect)) },
            };

            // The lambdas read the static rect fields at call time, so they pick up the values
            // ConfigureRects writes on each paint rather than values copied when this table was
            // built.
            _componentPositions = new Dictionary<ComponentPosition, Func<SKRect>>()
            {
                { ComponentPosition.TopLeft,        () => _componentTopLeftRect },
                { ComponentPosition.TopRight,       () => _componentTopRightRect },
                { ComponentPosition.Bottom,         () => _componentBottomRect },
            };
        }

        /// <summary>
        /// Horizontal offset from the centre of a point at 30° from the horizontal: cos 30° times
        /// the radius, taken as half the rect width.
        /// </summary>
        private static float X60Degrees(SKRect rect)
        {
            return 0.5f* (float)Math.Sqrt(3)* (0.5f * rect.Width);
        }

        /// <summary>
        /// Vertical offset of that same point: sin 30° (0.5) times half the width, so it assumes a
        /// square rect, which the top and bottom rects are.
        /// </summary>
        private static float Y60Degrees(SKRect rect)
        {
            return 0.5f * (0.5f * rect.Width);
        }

        /// <summary>
        /// Layout rectangles in surface pixels, written by ConfigureRects before anything is drawn
        /// and read through the position lambdas and GetGraphHeight.
        /// </summary>
        private static SKRect _topRect;
        private static SKRect _bottomRect;
        private static SKRect _leftRect;
        private static SKRect _rightRect;
        private static SKRect _componentTopRightRect;
        private static SKRect _componentTopLeftRect;
        private static SKRect _componentBottomRect;

        /// <summary>
        /// The Grid's only row; its height is reset after every paint so the control takes the
        /// drawn height.
        /// </summary>
        private RowDefinition _gridRow;

        public ConnectionsGraph(IList<Component> components)
        {
            // With a null or empty list no canvas is created and no handler is attached, so the
            // control stays empty.
            if (components == null || components.Count == 0)
                return;

            _components = components;
            _margin = 10;

            // Keyed by component count. The list at each key is indexed in the same order as
            // _components, giving each component a position and a function returning its arcs.
            // Index 0 sits top right and draws none of its own. Index 1 sits top left and draws
            // ArcTop to a BOX device, otherwise SemiArcBottomLeft. Index 2 sits at the bottom and
            // draws SemiArcBottomRight to a BOX, otherwise SemiArcBottomLeft.
            _componentConfigurations = new Dictionary<int, List<Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>>>()
            {
                {
                    2,  new List<Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>>()
                        {
                            new Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>(ComponentPosition.TopRight, c => null),
                            new Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>(ComponentPosition.TopLeft, c => GetConnectionInfo(c, ArcPosition.ArcTop, ArcPosition.SemiArcBottomLeft))
                        }
                },
                {
                    3,  new List<Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>>()
                        {
                            new Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>(ComponentPosition.TopRight, c => null),
                            new Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>(ComponentPosition.TopLeft, c => GetConnectionInfo(c, ArcPosition.ArcTop, ArcPosition.SemiArcBottomLeft)),
                            new Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>(ComponentPosition.Bottom, c => GetConnectionInfo(c, ArcPosition.SemiArcBottomRight, ArcPosition.SemiArcBottomLeft))
                        }
                }
            };

            // Maps each arc to the oval it is drawn on; lambdas again defer the read until after
            // ConfigureRects.
            _rectPositions = new Dictionary<ArcPosition, Func<SKRect>>()
            {
                { ArcPosition.ArcTop, () => _topRect },
                { ArcPosition.SemiArcTopLeft, () => _topRect },
                { ArcPosition.SemiArcTopRight, () => _topRect },

                { ArcPosition.ArcLeft, () => _leftRect },

                { ArcPosition.ArcRight, () => _rightRect },

                { ArcPosition.ArcBottom, () => _bottomRect },
                { ArcPosition.SemiArcBottomLeft, () => _bottomRect },
                { ArcPosition.SemiArcBottomRight, () => _bottomRect }
            };

            SKCanvasView sKCanvas = new SKCanvasView();
            sKCanvas.PaintSurface += Canvas_PaintSurface;

            // The row is created empty; its height is only known once the first paint has measured
            // the surface.
            _gridRow = new RowDefinition();
            RowDefinitions.Add(_gridRow);
            VerticalOptions = LayoutOptions.StartAndExpand;

            Children.Add(sKCanvas, 0, 0);
        }

        private void Canvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            e.Surface.Canvas.Clear(SKColors.White);

            int componentIndex = 0;

            List<Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>> ctorConfigs;

            // For any count other than 2 or 3, the canvas stays plain white and the row height is
            // not updated.
            if (!_componentConfigurations.TryGetValue(_components.Count, out ctorConfigs))
                return;

            // Must run before the drawing below, which reads the rects it sets through the lookup
            // tables.
            ConfigureRects(e);

            // The connection icon is decoded once per paint, shared by every circle, and disposed
            // after the arc pass.
            using (SKBitmap imageBitmap = GetConnectionBitmap())
            {
                foreach (Component component in _components)
                {
                    // The counter advances once per component; since the key equals
                    // _components.Count, the index stays within the list.
                    List<Tuple<ArcPosition, ConnectionStrength, int>> connections = ctorConfigs[componentIndex++].Item2(component);

                    if (connections != null)
                    {
                        foreach (Tuple<ArcPosition, ConnectionStrength, int> connection in connections)
                        {
                            // The strength picks the arc colour and the optional dash effect;
                            // Item1 picks the oval and angles, and Item3 is the value printed in
                            // the circle.
                            Tuple<SKColor, SKPathEffect> style = _arcStyle[connection.Item2];
                            DrawArc(e, _rectPositions[connection.Item1](), style.Item1, connection.Item1, imageBitmap, connection.Item3, component, _components.Count, connection.Item2, style.Item2);
                        }
                    }
                }
            }

            // A second pass draws the components after all arcs, so the images sit on top of the
            // arc ends.
            componentIndex = 0;

            foreach (Component component in _components)
            {
                Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>> config = ctorConfigs[componentIndex++];

                DrawComponent(e, component, config.Item1);
            }

            // The height is computed in surface pixels and divided by App.DisplayScaleFactor
            // before being used as the row's layout height.
            _gridRow.Height = new GridLength(GetGraphHeight() / App.DisplayScaleFactor);
        }

        private void ConfigureRects(SKPaintSurfaceEventArgs e)
        {
            // Worked example for width 1000 with margin 10: diameter 490, offset 58.8 (12% of the
            // diameter). That gives topRect (255, 68.8, 745, 558.8) and bottomRect (255, 313.8,
            // 745, 803.8), so the bottom oval overlaps the top one by half a diameter.
            float halfSurfaceWidth = 0.5f * e.Info.Width;
            float diameter = halfSurfaceWidth - _margin;
            float tenPercent = 0.12f * diameter;

            _topRect = new SKRect(halfSurfaceWidth-0.5f*diameter, _margin + tenPercent, halfSurfaceWidth + 0.5f * diameter, _margin + tenPercent + diameter);
            _bottomRect = new SKRect(halfSurfaceWidth - 0.5f * diameter, _topRect.Bottom - 0.5f*diameter, halfSurfaceWidth + 0.5f * diameter, _topRect.Bottom - 0.5f * diameter + diameter);

            // The side rects are taller than wide: they start a quarter diameter above the top
            // oval's centre and end a quarter diameter below the bottom oval's centre. With the
            // example numbers that is 191.3 to 681.3.
            _leftRect = new SKRect(_margin + tenPercent, _topRect.MidY - 0.25f*diameter, 0.5f*_margin+ tenPercent + diameter, _bottomRect.MidY + 0.25f*diameter);
            _rightRect = new SKRect(e.Info.Width - _margin - tenPercent - diameter, _topRect.MidY - 0.25f * diameter,
              e.Info.Width - _margin - tenPercent, _bottomRect.MidY + 0.25f * diameter);

            // Component boxes for all positions are sized from the first component's image. If it
            // has no stream image, the size is zero and the boxes collapse to their anchor points.
            Component component = _components.FirstOrDefault();

            int imageWidth = 0;
            int imageHeight = 0;

            if (component != null)
            {
                using (SKBitmap componentBitmap = GetSKBitmapFromImageSource(component.NodeInfo.NodeImageInfo?.Image))
                {
                    if (componentBitmap != null)
                    {
                        imageWidth = componentBitmap.Width;
                        imageHeight = componentBitmap.Height;
                    }
                }
            }

            float halfWidth = 0.5f * imageWidth;
            float halfHeight = 0.5f * imageHeight;

            // Top-right and top-left boxes are centred on the ends of the top oval's horizontal
            // diameter, where ArcTop and the quarter arcs end. The bottom box is centred on the
            // bottom oval's lowest point.
            _componentTopRightRect = new SKRect(_topRect.Right - halfWidth, _topRect.MidY - halfHeight, _topRect.Right + halfWidth, _topRect.MidY + halfHeight);
            _componentTopLeftRect = new SKRect(_topRect.Left - halfWidth, _topRect.MidY - halfHeight, _topRect.Left + halfWidth, _topRect.MidY + halfHeight);
            _componentBottomRect = new SKRect(_bottomRect.MidX - halfWidth, _bottomRect.Bottom - halfHeight, _bottomRect.MidX + halfWidth, _bottomRect.Bottom + halfHeight);
        }

        /// <summary>
        /// Returns one entry per ConnectionInfo, choosing the arc by whether the connected
        /// component's devtype is BOX. The result is empty, not null, when ConnectionInfo is null.
        /// </summary>
        private static List<Tuple<ArcPosition, ConnectionStrength, int>> GetConnectionInfo(Component component, ArcPosition boxArcPosition, ArcPosition otherControlArcPosition)
        {
            List<Tuple<ArcPosition, ConnectionStrength, int>> connection = new List<Tuple<ArcPosition, ConnectionStrength, int>>();

            if (component.ConnectionInfo != null)
            {
                foreach (ConnectionInfo info in component.ConnectionInfo)
                {
                    connection.Add((NodeTypes.NodeDeviceType)info.Component.NodeInfo.devtype == NodeTypes.NodeDeviceType.BOX ? new Tuple<ArcPosition, ConnectionStrength, int>(boxArcPosition, info.Strength, info.PowerRatio) : new Tuple<ArcPosition, ConnectionStrength, int>(otherControlArcPosition, info.Strength, info.PowerRatio));
                }
            }

            return connection;
        }

        /// <summary>
        /// Blocks on the image stream's task; the caller owns the returned bitmap and must dispose
        /// it.
        /// </summary>
        private SKBitmap GetConnectionBitmap()
        {
            SKManagedStream skStream = new SKManagedStream(((StreamImageSource)Forms9Patch.ImageSource.FromMultiResource(Images.Connection, null)).Stream(CancellationToken.None).Result);
            SKBitmap connectionImage = SKBitmap.Decode(skStream);
            skStream.Dispose();
            return connectionImage;
        }

        private void DrawArc(SKPaintSurfaceEventArgs e, SKRect rect, SKColor color, ArcPosition arcPosition, SKBitmap connectionImage, int dBmValue, Component component, int numberConnects, ConnectionStrength strength, SKPathEffect lineEffect = null)
        {
            SKCanvas canvas = e.Surface.Canvas;

            using (SKPaint linePaint = new SKPaint())
            {
                float[] intervals = { 10, 10 };
                linePaint.IsAntialias = true;

                // In the three-component layout ArcTop is drawn gray, but its circle below still
                // uses the strength colour.
                if (arcPosition == ArcPosition.ArcTop && numberConnects > 2)
                {
                    linePaint.Color = new SKColor(169, 169, 169);
                }
                else
                {
                    linePaint.Color = color;
                }

                linePaint.IsStroke = true;
                linePaint.StrokeWidth = 12;

                // RF nodes get a dash of 10 on and 10 off with phase 20 and butt caps, replacing
                // the strength's effect. Other nodes use the strength effect with round caps.
                if ((NodeTypes.NodeNetwork)component.NodeInfo.netw == NodeTypes.NodeNetwork.RF)
                {
                    linePaint.PathEffect = SKPathEffect.CreateDash(intervals, 20);
                    linePaint.StrokeCap = SKStrokeCap.Butt;
                }
                else
                {
                    linePaint.PathEffect = lineEffect;
                    linePaint.StrokeCap = SKStrokeCap.Round;
                }

                using (SKPath sketchPath = new SKPath())
                {
                    ArcAngles angles = _arcAngles[arcPosition];
                    // AddArc traces part of the oval inscribed in rect, so the rect decides both
                    // the arc's size and its position.
                    sketchPath.AddArc(rect, angles.StartAngle, angles.SweepAngle);
                    canvas.DrawPath(sketchPath, linePaint);
                }

                // The circle is drawn after the stroke so it covers the arc at its label point.
                DrawCircle(e, rect, color, arcPosition, connectionImage, dBmValue, strength, component);
            }
        }

        private void DrawCircle(SKPaintSurfaceEventArgs e, SKRect rect, SKColor color, ArcPosition arcPosition, SKBitmap connectionImage, int dBmValue, ConnectionStrength strength, Component component)
        {
            SKCanvas canvas = e.Surface.Canvas;

            // The radius is 14% of the oval width: 68.6 for a 490 oval, which makes the inset
            // below about 9.6.
            float dBmCircleSize = 0.14f * rect.Width;
            SKPoint circlePosition = _circlePositions[arcPosition](rect);

            using (SKPaint circlePaint = new SKPaint())
            {
                circlePaint.IsAntialias = true;

                float tenPercent = 0.14f * dBmCircleSize;

                // The first disc is a blurred translucent black copy shifted down and right by the
                // inset, acting as a drop shadow.
                circlePaint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 5);
                circlePaint.Color = new SKColor(0, 0, 0, 80);
                canvas.DrawCircle(circlePosition.X + tenPercent, circlePosition.Y + tenPercent, dBmCircleSize, circlePaint);

                circlePaint.MaskFilter = null;

                // A full-size white disc, then a strength-coloured disc shrunk by the inset,
                // leaves a white ring about 9.6 pixels wide in the example.
                circlePaint.Color = SKColors.White;
                canvas.DrawCircle(circlePosition.X, circlePosition.Y, dBmCircleSize, circlePaint);

                circlePaint.Color = color;
                canvas.DrawCircle(circlePosition.X, circlePosition.Y, dBmCircleSize - tenPercent, circlePaint);

                circlePaint.TextAlign = SKTextAlign.Center;
                circlePaint.IsAntialias = true;
                circlePaint.Color = SKColors.Gray;
                // Text size is 3% of the surface width, e.g. 30 on a 1000-wide surface.
                circlePaint.TextSize = 0.03f * e.Info.Width;

                // RF nodes, and nodes whose rssi_n2m is 0 while rssi_n2h is 255, show a localized
                // strength word; all others show the dBm value formatted into a resource string.
                if ((NodeTypes.NodeNetwork)component.NodeInfo.netw == NodeTypes.NodeNetwork.RF || (component.NodeInfo.rssi_n2m == 0 && component.NodeInfo.rssi_n2h == 255))
                {
                    String signalStrenghText = "";

                    if (strength == ConnectionStrength.Good)
                    {
                        signalStrenghText = ZalleDex.Resources.AppResources.CommunicationDetailConnectionStrengthOk;
                    }
                    else if (strength == ConnectionStrength.Weak)
                    {
                        signalStrenghText = ZalleDex.Resources.AppResources.CommunicationDetailConnectionStrengthWarning;
                    }
                    else if (strength == ConnectionStrength.Bad)
                    {
                        signalStrenghText = ZalleDex.Resources.AppResources.CommunicationDetailConnectionStrengthBad;
                    }
                    else if (strength == ConnectionStrength.None)
                    {
                        signalStrenghText = ZalleDex.Resources.AppResources.CommunicationDetailConnectionStrengthNoConnection;

                    }
                    // The baseline sits two text heights below the circle's bottom edge. A
                    // strength not matched above leaves the text empty.
                    canvas.DrawText(string.Format("{0}", signalStrenghText), circlePosition.X, circlePosition.Y + dBmCircleSize + 2 * circlePaint.TextSize, circlePaint);
                } else
                {
                    canvas.DrawText(string.Format(ZalleDex.Resources.AppResources.CommunicationDetailDBM, dBmValue.ToString()), circlePosition.X, circlePosition.Y + dBmCircleSize + 2 * circlePaint.TextSize, circlePaint);
                }

                
            }

            using (SKPaint paint = new SKPaint())
            {
                // The connection icon is drawn at its native pixel size, centred on the circle.
                SKRect connectionRect = SKRect.Create(circlePosition.X - 0.5f * connectionImage.Width, circlePosition.Y - 0.5f * connectionImage.Height, connectionImage.Width, connectionImage.Height);
                canvas.DrawBitmap(connectionImage, connectionRect, paint);
            }
        }

        private void DrawComponent(SKPaintSurfaceEventArgs e, Component component, ComponentPosition componentPosition)
        {
            SKCanvas canvas = e.Surface.Canvas;

            using (SKPaint textPaint = new SKPaint())
            {
                // The box comes from the shared static rects, so every component's image is scaled
                // into the first component's image size.
                SKRect componentRect = _componentPositions[componentPosition]();

                using (SKBitmap componentBitmap = GetSKBitmapFromImageSource(component.NodeInfo.NodeImageInfo?.Image))
                {
                    // Returning here leaves both using blocks, so a component without a stream
                    // image gets no number or name either.
                    if (componentBitmap == null)
                        return;

                    canvas.DrawBitmap(componentBitmap, componentRect, textPaint);
                }

                textPaint.TextAlign = SKTextAlign.Center;
                textPaint.IsAntialias = true;
                textPaint.FakeBoldText = true;
                textPaint.TextSize = 0.04f * e.Info.Width;

                // The node number is the first text line, one text height below the image.
                canvas.DrawText(component.NodeInfo.node.ToString(), componentRect.MidX, componentRect.Bottom + textPaint.TextSize, textPaint);

                // Display device name over several lines (if too long);

                if (component.NodeInfo.NodeImageInfo?.OfficialName.Length > 20)
                {
                    // Tags matched by the non-greedy pattern are stripped, then the name is split
                    // on whitespace into words.
                    var deviceInfo = Regex.Replace(component.NodeInfo.NodeImageInfo?.OfficialName, "<.*?>", string.Empty).Split();
                    var temporaryDeviceName = "";

                    var numberOfLine = 2;

                    foreach (var word in deviceInfo)
                    {
                        if (word.Length + temporaryDeviceName.Length > 20)
                        {
                            canvas.DrawText(temporaryDeviceName, componentRect.MidX, (componentRect.Bottom + ((numberOfLine + ((numberOfLine - 1) * 0.2f))) * textPaint.TextSize), textPaint);
                            numberOfLine += 1;
                            temporaryDeviceName = word + " ";

                        }
                        else
                        {
                            temporaryDeviceName = temporaryDeviceName + word + " ";
                        }
                    }

                    canvas.DrawText(temporaryDeviceName, componentRect.MidX, (componentRect.Bottom + ((numberOfLine + ((numberOfLine - 1) * 0.2f))) * textPaint.TextSize), textPaint);
                }
                else
                {
                    // When NodeImageInfo is null, the lifted comparison above is false and this
                    // branch draws an empty string at the 2.2 baseline.
                    canvas.DrawText($"{component.NodeInfo.NodeImageInfo?.OfficialName}", componentRect.MidX, componentRect.Bottom + (2.2f * textPaint.TextSize), textPaint);
                }
            }
        }

        /// <summary>
        /// Only a StreamImageSource is decoded, blocking on its stream task; any other source
        /// yields null. The caller disposes the bitmap.
        /// </summary>
        private SKBitmap GetSKBitmapFromImageSource(ImageSource image)
        {
            if (image != null && image is StreamImageSource)
            {
                var imgSource = (StreamImageSource)image;
                SKManagedStream skStream = new SKManagedStream(imgSource.Stream(CancellationToken.None).Result);
                SKBitmap imageBitmap = SKBitmap.Decode(skStream);
                skStream.Dispose();
                return imageBitmap;
            }

            return null;
        }

        /// <summary>
        /// For three components the height is the sum of both oval heights and the bottom box
        /// height, e.g. 490 + 490 + image height. For two it is the top oval plus the image height.
        /// Both are in surface pixels.
        /// </summary>
        private double GetGraphHeight()
        {
            if(_components.Count > 2)
            {
                return _topRect.Height + _bottomRect.Height + _componentBottomRect.Height;
            } else
            {
                return _topRect.Height + _componentTopRightRect.Height;
            }
        }

        public enum ArcPosition
        {
            ArcTop,
            ArcLeft,
            ArcRight,
            ArcBottom,
            SemiArcTopLeft,
            SemiArcTopRight,
            SemiArcBottomLeft,
            SemiArcBottomRight
        }

        /// <summary>
        /// _componentPositions maps only TopLeft, TopRight and Bottom, and those are the only
        /// positions the configurations use.
        /// </summary>
        private enum ComponentPosition
        {
            Top,
            TopLeft,
            TopRight,
            Bottom,
            BottomLeft,
            BottomRight
        }

        private enum RectPosition
        {
            Top,
            Bottom,
            Left,
            Right
        }

        private struct LineCoords
        {
            public float X0 { get; set; }
            public float Y0 { get; set; }
            public float X1 { get; set; }
            public float Y1 { get; set; }

            public LineCoords(float x0, float y0, float x1, float y1)
            {
                X0 = x0;
                X1 = x1;
                Y0 = y0;
                Y1 = y1;
            }
        }

        /// <summary>
        /// Start and sweep angles in degrees, passed directly to SKPath.AddArc.
        /// </summary>
        private struct ArcAngles
        {
            public float StartAngle { get; set; }
            public float SweepAngle { get; set; }

            public ArcAngles(float startAngle, float sweepAngle)
            {
                StartAngle = startAngle;
                SweepAngle = sweepAngle;
            }
        }

        /// <summary>
        /// One link from the owning component to Component. PowerRatio is the number printed as dBm
        /// in the arc's circle.
        /// </summary>
        public class ConnectionInfo
        {
            public Component Component { get; private set; }
            public ConnectionStrength Strength { get; private set; }
            public int PowerRatio { get; set; }

            public ConnectionInfo(Component component, ConnectionStrength strength, int dBmValue)
            {
                Component = component;
                Strength = strength;
                PowerRatio = dBmValue;
            }
        }

        /// <summary>
        /// A node plus its outgoing links; ConnectionInfo may be null, which draws no arcs.
        /// </summary>
        public class Component
        {
            public NodeInfo NodeInfo { get; set; }
            public IEnumerable<ConnectionInfo> ConnectionInfo { get; set; }
        }

        private int _margin;

        /// <summary>
        /// The list order decides each component's slot in the chosen configuration.
        /// </summary>
        private IList<Component> _components;
        private IDictionary<int, List<Tuple<ComponentPosition, Func<Component, List<Tuple<ArcPosition, ConnectionStrength, int>>>>>>
            _componentConfigurations;

        private static IDictionary<ConnectionStrength, Tuple<SKColor, SKPathEffect>> _arcStyle;
        private static IDictionary<ArcPosition, ArcAngles> _arcAngles;
        private static IDictionary<ArcPosition, Func<SKRect, SKPoint>> _circlePositions;

        private static IDictionary<ComponentPosition, Func<SKRect>> _componentPositions;

        /// <summary>
        /// Held per instance, but its lambdas read the shared static rects.
        /// </summary>
        private IDictionary<ArcPosition, Func<SKRect>> _rectPositions;
    }
}
