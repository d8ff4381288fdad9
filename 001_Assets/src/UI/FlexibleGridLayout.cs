/*
 * Places every child during the horizontal input pass: it derives the cell width from the parent,
 * puts each child at the top of the column with the least stacked height, and reports the tallest
 * column as the preferred height. The other three layout passes are left empty, so all positioning
 * happens here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlexibleGridLayout : LayoutGroup
{
    // Masonry-style grid layout: each child goes into the currently shortest column

    [SerializeField] private Vector2 spacing = Vector2.zero;
    [SerializeField] private bool fitX = true;

    public int columns;
    public Vector2 cellSize;

    protected FlexibleGridLayout()
    {
    }

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();

        if(columns <= 0)
        {
            return;
        }

        float parentWidth = rectTransform.rect.width;

        // Width left after the gaps and padding is split evenly. For example, 400 wide with 3
        // columns, spacing 10 and padding 5 on each side gives (400 - 20 - 10) / 3 = 123.33.
        float cellWidth = (parentWidth - ((spacing.x) * (columns - 1)) - padding.left - padding.right);
        cellWidth /= columns;
        
        cellSize.x = fitX ? cellWidth : cellSize.x;
        columns = System.Math.Max(0, columns);


        List<float> heights = new List<float>();
        for (int i = 0; i < columns; i++)
        {
            heights.Add(0);
        }

        float maxHeight = 0;

        for (int i = 0; i < rectChildren.Count; i++)
        {
            var item = rectChildren[i];

            Vector2 finalChildSize = cellSize;
            // Each child is expected to carry a LayoutElement; its preferred height sets the cell
            // height, while the width stays uniform.
            finalChildSize.y= item.GetComponent<LayoutElement>().preferredHeight;

            int min = 0;
            float minValue = heights[0];

            // Only a strictly smaller height wins, so ties go to the lowest index, and the first
            // row fills from left to right.
            for (int j = 1; j < columns; j++)
            {
                if (heights[j] < minValue)
                {
                    min = j;
                    minValue= heights[j];
                }
            }

            var xPos = min *(cellSize.x + spacing.x) + padding.left;
            SetChildAlongAxis(item, 0, xPos, cellSize.x);
            SetChildAlongAxis(item, 1, heights[min] + padding.top, finalChildSize.y);

            heights[min] += finalChildSize.y + spacing.y;

            if (heights[min] > maxHeight)
            {
                maxHeight= heights[min];
            }
            
        }

        // The tallest column plus 10 is passed to axis 1 as the preferred height, with a minimum
        // of 0.
        SetLayoutInputForAxis(0, maxHeight +10,-1,1);

    }

    public override void CalculateLayoutInputVertical() { }

    public override void SetLayoutHorizontal() { }

    public override void SetLayoutVertical() { }
}
