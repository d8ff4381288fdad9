using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EVRAFEN.Graphing {
    /// <summary>
    /// Draws the points, and optionally lines between consecutive points, into a texture shown by
    /// the RawImage. Width, Height and drawnPoints must be set and SetupTexture called before
    /// DrawTexture.
    /// </summary>
    public class TextureGraph : MonoBehaviour {
        /// <summary>
        /// Positions and Colors are parallel lists: Colors[i] colors the box at Positions[i], so
        /// Colors needs at least as many entries as Positions.
        /// </summary>
        internal struct DrawnPoints {
            internal List<Vector2> Positions;
            internal List<Color> Colors;

            internal DrawnPoints(List<Vector2> points, List<Color> colors) {
                Positions = points;
                Colors = colors;
            }
        }
        
        [SerializeField] private RawImage graphImage;

        private RectTransform graphImageRT;
        private Texture2D texture;

        internal int Width;
        internal int Height;
        internal bool TransparentBorder;

        internal bool DrawLines;
        internal int PointRadius = 4;
        internal Color PointColor = Color.red;

        internal int LineThickness = 2;
        internal Color LineColor = Color.blue;
        internal bool AntialiasLines = true;

        internal DrawnPoints drawnPoints;

        /// <summary>
        /// Only raised while drawing runs as a coroutine; values go from 0 to 100.
        /// </summary>
        internal event UnityAction<float> OnDrawingPercentUpdated;

        /// <summary>
        /// Must run before GetGraphDimensions or GetGraphLossyScale, which read the cached
        /// RectTransform.
        /// </summary>
        public void Init() {
            graphImageRT = graphImage.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Builds a new texture from the current Width and Height each call, without mipmaps. Clamp
        /// keeps bilinear sampling at one edge from blending in pixels from the opposite edge.
        /// </summary>
        internal void SetupTexture() {
            texture = new Texture2D(Width, Height, TextureFormat.RGBA32, false) {
                anisoLevel = 0,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
            };

            graphImage.texture = texture;
        }

        //Sets the background to transparent, iterates over each point, and creates a texture
        internal void DrawTexture() {
            SetBackgroundTransparent();
            // The cleared background is uploaded first so the image shows empty while the
            // coroutine fills it over several frames.
            texture.Apply();

            // Coroutines only run on an active object, so an inactive graph is drawn synchronously
            // in one call.
            if (gameObject.activeInHierarchy) {
                // Stops an earlier drawing pass so two passes never write into the same texture at
                // once.
                StopAllCoroutines();
                StartCoroutine(CreateTextureThread());
            }
            else {
                CreateTexture();
            }
        }

        private void CreateTexture() {
            for (int i = 0; i < drawnPoints.Positions.Count; i++) {
                Vector2 currentPoint = drawnPoints.Positions[i];

                //Draw a line to the next point if valid
                if (DrawLines && i < drawnPoints.Positions.Count - 1) {
                    // The line is drawn before the box at the same point, so the box covers the
                    // line's end there.
                    DrawLine(currentPoint, drawnPoints.Positions[i + 1]);
                }

                //The point is always drawn
                CreateBox(currentPoint, PointRadius, drawnPoints.Colors[i]);
            }

            FinishTextureDrawing();
        }

        /// <summary>
        /// Draws the same as CreateTexture, but spread over frames. Pixels are only uploaded in
        /// FinishTextureDrawing.
        /// </summary>
        private IEnumerator CreateTextureThread() {
            OnDrawingPercentUpdated?.Invoke(0f);
            // Time passed since the last progress update was sent.
            float timeCount = 0;
            for (int i = 0; i < drawnPoints.Positions.Count; i++) {
                Vector2 currentPoint = drawnPoints.Positions[i];

                //Draw a line to the next point if valid
                if (DrawLines && i < drawnPoints.Positions.Count - 1) {
                    DrawLine(currentPoint, drawnPoints.Positions[i + 1]);
                }

                //The point is always drawn
                CreateBox(currentPoint, PointRadius, drawnPoints.Colors[i]);

                // Keep track of seconds passed ->
                // If enough time has passed (i.e. more than fixedDeltaTime has passed) send an update
                timeCount += Time.deltaTime;
                // Time.deltaTime is fixed within a frame, so this counts points: with deltaTime
                // 0.016 and fixedDeltaTime 0.02 it yields after every second point.
                if (timeCount > Time.fixedDeltaTime) {
                    // update progress in percentages
                    var percent = (float) Math.Round((float) i / (drawnPoints.Positions.Count - 1) * 100f);
                    OnDrawingPercentUpdated?.Invoke(percent);

                    // reset the timer
                    timeCount = 0;

                    yield return null;
                }
            }

            // Sent even if no intermediate update fired, so listeners always end at 100.
            OnDrawingPercentUpdated?.Invoke(100f);

            FinishTextureDrawing();
        }

        /// <summary>
        /// The border is cleared after all points so boxes near the edge can't cover it.
        /// </summary>
        private void FinishTextureDrawing() {
            //Burn a transparent border in if toggled
            if (TransparentBorder) {
                SetTransparentBorder();
            }

            //Apply the finished texture
            texture.Apply();
        }

        //Draws a line between two points if its thickness is greater than zero, using the most efficient method
        private void DrawLine(Vector2 point1, Vector2 point2) {
            // A thickness of 0 or less draws no lines even when DrawLines is set.
            if (LineThickness > 0) {
                //If with a thickness of 1, no antialiasing and standard lines
                if (LineThickness == 1 && !AntialiasLines) {
                    // Thin lines without antialiasing take the cheaper integer path.
                    CreateLine(point1, point2, LineColor);
                }
                //Else use complicated method
                else {
                    // Positions are truncated to whole pixels; sub-pixel parts are dropped here.
                    CreateLineWithThickness((int) point1.x, (int) point1.y, (int) point2.x, (int) point2.y, LineThickness, LineColor, AntialiasLines);
                }
            }
        }

        //Sets every pixel in the background to transparent
        private void SetBackgroundTransparent() {
            // One SetPixel per texel, so cost grows with Width * Height; nothing shows until
            // Apply.
            for (int x = 0; x < Width; x++) {
                for (int y = 0; y < Height; y++) {
                    texture.SetPixel(x, y, Color.clear);
                }
            }
        }

        //Takes every pixel at the border of the texture and sets it clear (looks nicer)
        private void SetTransparentBorder() {
            for (int x = 0; x < Width; x++) {
                texture.SetPixel(x, 0, Color.clear);
                texture.SetPixel(x, Height, Color.clear);
            }

            for (int y = 0; y < Height; y++) {
                texture.SetPixel(0, y, Color.clear);
                texture.SetPixel(Width, y, Color.clear);
            }
        }

        //Offsets the upper right hand corner of the graph back to the lower left hand corner in the texture
        public void OffsetTexture(Vector2 offset) {
            // Only the uv origin moves; the uv width and height stay as set on the RawImage.
            Rect uvRect = graphImage.uvRect;

            uvRect.x = offset.x;
            uvRect.y = offset.y;

            graphImage.uvRect = uvRect;
        }

        public void ToggleTextureVisibility(bool isVisible) {
            graphImage.gameObject.SetActive(isVisible);
        }

        //Returns a vector of the rendered width/height
        public Vector2 GetGraphDimensions() {
            return new Vector2(graphImageRT.rect.width, graphImageRT.rect.height);
        }

        //Returns the lossy scale of the graph
        public Vector3 GetGraphLossyScale() {
            return graphImageRT.lossyScale;
        }

        //Creates a box of a certain color at a particular center and a radius of length
        private void CreateBox(Vector2 center, int radius, Color color) {
            // Only the center is range-checked. The box is (2 * radius + 1) pixels square, e.g.
            // radius 4 gives 9 x 9.
            if (center.x < 0 || center.y < 0 || center.x > Width || center.y > Height) {
                return;
            }

            int centerX = (int) center.x;
            int centerY = (int) center.y;

            //Draw the box by iterating over the radius from the center and setting all pixels to a certain color
            for (int x = centerX - radius; x < centerX + radius + 1; x++) {
                for (int y = centerY - radius; y < centerY + radius + 1; y++) {
                    texture.SetPixel(x, y, color);
                }
            }
        }

        //Creates a line between start and end of a certain color on the texture with a 1-pixel thickness
        private void CreateLine(Vector2 start, Vector2 end, Color color) {
            // Integer line walk with err = dx + dy (dy is negative); each step moves x, y or both,
            // giving a one-pixel, 8-connected line.
            int x0 = (int) start.x;
            int y0 = (int) start.y;

            int x1 = (int) end.x;
            int y1 = (int) end.y;

            int dx = Mathf.Abs(x1 - x0);
            int sx = x0 < x1 ? 1 : -1;

            int dy = -Mathf.Abs(y1 - y0);
            int sy = y0 < y1 ? 1 : -1;

            int err = dx + dy;

            while (true) {
                //If valid, set the pixel
                if (x0 > 0 && y0 > 0 && x0 < Width && y0 < Height) {
                    // Off-texture pixels are skipped but stepping continues, so the part of the
                    // line still on the texture is drawn.
                    texture.SetPixel(x0, y0, color);
                }

                //If the endpoint is hit, break the loop (square lines)
                if (x0 == x1 && y0 == y1) {
                    // Checked after plotting, so the end point is drawn and a zero-length line
                    // still sets one pixel.
                    break;
                }

                int e2 = 2 * err;
                if (e2 >= dy) {
                    err += dy;
                    x0 += sx;
                }

                if (e2 <= dx) {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        /* Upgraded Xiaolin Wu's line-drawing algorithm with sub-pixel position and the ability to draw thick lines */
        private void CreateLineWithThickness(int startX, int startY, int endX, int endY, float thickness, Color color, bool antiAlias) {
            //Are lines vertical or horizontal?
            int x = Mathf.Abs(endX - startX);
            // x and y are the absolute spans, err the error term for the walk along the center of
            // the line, sx and sy the step directions.
            int sx = startX < endX ? 1 : -1;
            int y = Mathf.Abs(endY - startY);
            int sy = startY < endY ? 1 : -1;
            int err = x - y;

            //Length of the line (y=x at 0 distance away from the line, y=-x at 1)
            float line = (x + y == 0) ? 1 : Mathf.Sqrt((float) x * x + (float) y * y);

            //Adjusts the size of the thick point at the end of a line
            thickness = (thickness + 1) / 2;

            //Loops over each pixel of the line until the endpoint is hit
            while (true) {
                //Lerp between the colors, the closer the pixel gets to the center of the line, the more weight the line color has,
                //and the less weight the background color has
                float alpha = 1f - Mathf.Max(0, 1 * (Mathf.Abs(err - x + y) / line - thickness + 1));

                // Without antialiasing, coverage is rounded to fully opaque or fully clear at 0.5.
                if (!antiAlias) {
                    alpha = alpha < 0.5f ? 0 : 1;
                }

                // Coverage goes only into alpha, and SetPixel replaces the pixel rather than
                // blending, so a faint edge pixel can overwrite an opaque one drawn earlier.
                var finalColor = new Color(color.r, color.g, color.b, alpha);

                //Set the point at the center of the line
                if (startX > 0 && startY > 0 && startX < Width && startY < Height) {
                    texture.SetPixel(startX, startY, finalColor);
                }

                int e2 = err;
                int x2 = startX;

                //Around the corner
                if (2 * e2 >= -x) {
                    int y2 = startY;
                    // Walks outward in y from the center pixel while the distance stays within
                    // line * thickness, painting the width of an x step.
                    for (e2 += y; e2 < line * thickness && (endY != y2 || x > y); e2 += x) {
                        //Alpha blend as described above
                        alpha = 1f - Mathf.Max(0, 1 * (Mathf.Abs(e2) / line - thickness + 1));

                        if (!antiAlias) {
                            alpha = alpha < 0.5f ? 0 : 1;
                        }

                        finalColor = new Color(color.r, color.g, color.b, alpha);

                        //Offset in the y-direction, the line width, the direction the pixel is heading in from the center of the line is +/-
                        y2 += sy;

                        //Set the up/down pixels
                        if (startX > 0 && y2 > 0 && startX < Width && y2 < Height) {
                            texture.SetPixel(startX, y2, finalColor);
                        }
                    }

                    //If the end has been reached, break the loop
                    if (startX == endX) {
                        break;
                    }

                    // e2 keeps the error from before this step so the y check below decides on the
                    // same value.
                    e2 = err;
                    err -= y;
                    startX += sx;
                }

                //Around the corner
                if (2 * e2 <= y) {
                    // Same outward walk, in x, for a y step.
                    for (e2 = x - e2; e2 < line * thickness && (endX != x2 || x < y); e2 += y) {
                        //Alpha blend as described above
                        alpha = 1f - Mathf.Max(0, 1 * (Mathf.Abs(e2) / line - thickness + 1));

                        if (!antiAlias) {
                            alpha = alpha < 0.5f ? 0 : 1;
                        }

                        finalColor = new Color(color.r, color.g, color.b, alpha);

                        //Offset in the x-direction, the line width, the direction the pixel is heading in from the center of the line is +/-
                        x2 += sx;

                        //Set the left/right pixels
                        if (x2 > 0 && startY > 0 && x2 < Width && startY < Height) {
                            texture.SetPixel(x2, startY, finalColor);
                        }
                    }

                    //If the end has been reached, break the loop
                    if (startY == endY) {
                        break;
                    }

                    //Otherwise, keep drawing
                    err += x;
                    // Only reached when both walks were done, so the loop ends once startX or
                    // startY reaches its end.
                    startY += sy;
                }
            }
        }
    }
}
