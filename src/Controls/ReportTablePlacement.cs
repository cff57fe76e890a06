using System;

namespace StratumWin.Controls
{
    // Where a rendered table sits on the page. One rule for every renderer: in a
    // sectioned run the table is centered only when it has a chart strip — every
    // other sectioned table sits at the page's inset.
    public static class ReportTablePlacement
    {
        // The one rule — every renderer applies it.
        public static bool CentersTables(bool sectioned, bool hasChartStrip) => !sectioned || hasChartStrip;
        // Left edge that centers drawnWidth in a band starting at contentLeft.
        public static float Left(float contentLeft, float contentWidth, float drawnWidth, bool centered)
            => !centered
                ? contentLeft
                : contentLeft + Math.Max(0f, (contentWidth - drawnWidth) / 2f);

        // The uniform factor that fits totalWidth across contentWidth.
        public static float FitScale(float totalWidth, float contentWidth)
            => totalWidth > contentWidth && totalWidth > 0 ? contentWidth / totalWidth : 1f;

        // The width a drawn table actually has.
        public static float DrawnWidth(float totalWidth, float contentWidth)
            => totalWidth * FitScale(totalWidth, contentWidth);

        // The safety floor applies to the drawn band, not the natural one.
        public static float FootnoteWidth(float totalWidth, float contentWidth)
            => Math.Max(1f, DrawnWidth(totalWidth, contentWidth));
    }
}
