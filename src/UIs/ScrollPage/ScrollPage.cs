/*
 * Turns a row of page controls into a touch-driven carousel that moves one page at a time. Each
 * page is one container width wide, so the inner row's minimum width is set to the width times the
 * page count. Finger drags move the scroll position directly once enough total movement has built
 * up. Lifting the finger tweens the view back to the current page or, past a threshold, on to the
 * next page, then raises ScrollEnded and refreshes the one-based page indicator.
 */
using System;
using System.Collections.Generic;
using Godot;

public sealed class ScrollPage : VBoxContainer
{
    public event Action ScrollEnded;
    public bool Scrollable { get; set; } = true;
    /// <summary>
    /// How far, in pixels, the view must move from the current page's start before a release
    /// changes page.
    /// </summary>
    public int ScrollThreshold { get; set; } = 125;
    /// <summary>
    /// Total absolute drag distance, in pixels, that must be passed after a release before drags
    /// start moving the scroll.
    /// </summary>
    public int ScrollSensitivity { get; set; } = 25;
    public int CurrentPage { get; private set; } = 1;
    public int PageCount
    {
        get
        {
            return pages.Count;
        }
    }


    private List<Control> pages = new List<Control>();
    /// <summary>
    /// Sum of the absolute horizontal drag steps since the last release of touch index 0, which
    /// resets it to zero.
    /// </summary>
    private int totalRelativeX = 0;

    private HBoxContainer pageContainer;
    private ScrollContainer scrollContainer;
    private Tween tween;
    private Label pageCount;
    

    public override void _Ready()
    {
        scrollContainer = GetNode<ScrollContainer>("ScrollContainer");
        pageContainer = GetNode<HBoxContainer>("ScrollContainer/Pages");
        tween = GetNode<Tween>("Tween");
        pageCount = GetNode<Label>("Indicator/PageCount");
        SetPage();
    }

    /// <summary>
    /// Collects the children already under the page row when the node becomes ready, and widens the
    /// row so that each page spans one container width.
    /// </summary>
    private void SetPage()
    {
        // Get all pages in scroll
        foreach (Control page in pageContainer.GetChildren())
        {
            pages.Add(page);
        }
        pageContainer.RectMinSize = new Vector2(RectSize.x * PageCount, 0.0f);
    }

    public void AddPage(Control control)
    {
        pages.Add(control);
        pageContainer.AddChild(control);
        pageContainer.RectMinSize = new Vector2(RectSize.x * PageCount, 0.0f);
    }

    public Control GetPage(int index)
    {
        // Reads the node's children rather than the pages list, so index is zero-based while
        // CurrentPage is one-based.
        return pageContainer.GetChild<Control>(index);
    }

    public void ClearPage()
    {
        pages.Clear();
        CurrentPage = 1;
        pageContainer.RemoveAllChild();
    }

    private void OnScrollPage_ScrollEnded()
    {
        if (PageCount < 1)
        {
            return;
        }

        float currentPageStart = GetPageStart(CurrentPage);
        // A positive offset means the view sits left of the current page, toward the previous one.
        // Example: with width 720, page 2 starts at 720, and a scroll position of 560 gives an
        // offset of 160, which is above 125, so page 1 is chosen.
        float offset = currentPageStart - scrollContainer.ScrollHorizontal;

        // Check if need to go to next/previous page
        if (Mathf.Abs(offset) > ScrollThreshold)
        {
            // The clamp to 1..PageCount makes a drag past the first or last page snap back to that
            // page.
            int newPage = Mathf.Clamp(offset > 0.0f ? CurrentPage - 1 : CurrentPage + 1, 1, PageCount);
            float pageStart = GetPageStart(newPage);
            TweenScrollH(ClampedPageStart(pageStart));
            CurrentPage = newPage;
        }
        else
        {
            // Short drags snap back to the start of the current page.
            TweenScrollH(Convert.ToInt32(currentPageStart));
        }

        ScrollEnded?.Invoke();
        UpdatePageCount();
    }

    private void OnPages_GUI_Input(InputEvent @event)
    {
        if (@event is InputEventScreenTouch touch)
        {
            // Only the first finger's release ends a scroll, and the drag total is cleared first
            // so the next gesture starts from zero.
            if ((touch.Index == 0) && !touch.Pressed)
            {
                totalRelativeX = 0;
                OnScrollPage_ScrollEnded();
            }
        }

        if (@event is InputEventScreenDrag drag)
        {
            if ((drag.Index == 0) && Scrollable)
            {
                int dragX = Convert.ToInt32(drag.Relative.x);
                totalRelativeX += Mathf.Abs(dragX);

                if (totalRelativeX > ScrollSensitivity)
                {
                    // Subtracting the delta makes the content follow the finger, so a drag to the
                    // right scrolls toward earlier pages.
                    scrollContainer.ScrollHorizontal -= dragX;
                }
            }
        }
        @event.Dispose();
    }

    public void EndScroll()
    {
        OnScrollPage_ScrollEnded();
    }

    public void UpdatePageCount()
    {
        pageCount.Text = $"{CurrentPage}/{PageCount}";
    }

    private int ClampedPageStart(float value)
    {
        // Keeps the target between 0 and the start of the last page.
        return Convert.ToInt32(Mathf.Clamp(value, 0.0f, GetPageStart(PageCount)));
    }

    private float GetPageStart(int page)
    {
        // Page 1 starts at 0, and page n starts at n minus one times the container width.
        return (page - 1) * RectSize.x;
    }

    private void TweenScrollH(int scrollH)
    {
        // Animates the scroll for 0.3 s from its current value to scrollH with a quadratic
        // ease-out.
        tween.InterpolateProperty(scrollContainer, "scroll_horizontal", null, scrollH, 0.3f, Tween.TransitionType.Quad, Tween.EaseType.Out);
        tween.Start();
    }
}
