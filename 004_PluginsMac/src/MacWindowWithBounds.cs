/*
 * Pairs an integer window id with a CoreGraphics screen rectangle, compared by value.
 */
using CoreGraphics;

namespace Plugins.Mac;

public record MacWindowWithBounds(int WindowId, CGRect ScreenBounds);
