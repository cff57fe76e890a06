/*
 * Derives heading and title font sizes from the body size, each rounded half away from zero and
 * kept at least a step above the level below, along with the fixed geometry of the banner rule.
 */
using System;

namespace StratumWin.Controls
{
    // What the report's titles amount to at a given body size.
    public static class ReportHeadingMetrics
    {
        public const float HeadingScale = 1.15f;
        public const float TitleScale = 1.40f;

        public const float BannerRuleGap = 6f;
        public const float BannerRuleWidth = 0.5f;
        public const float BannerRuleRoom = 6f;
        public const float BannerRuleBand = BannerRuleGap + BannerRuleWidth + BannerRuleRoom;
        public const double BannerRuleOpacity = 0.25;

        public static float HeadingFontSize(float bodyFontSize)
            => Math.Max(bodyFontSize + 1f,
                        (float)Math.Round(bodyFontSize * HeadingScale, MidpointRounding.AwayFromZero));

        /// <summary>
        /// Example: body 6 gives heading max(7, 7) = 7 and title max(9, 8) = 9, so here the floor
        /// wins over the scale.
        /// </summary>
        public static float TitleFontSize(float bodyFontSize)
            => Math.Max(HeadingFontSize(bodyFontSize) + 2f,
                        (float)Math.Round(bodyFontSize * TitleScale, MidpointRounding.AwayFromZero));
    }
}
