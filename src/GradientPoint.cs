/// <summary>
/// One gradient stop: color on the 0 to 255 scale, t in ticks.
/// </summary>
internal record GradientPoint(float r, float g, float b, float t);
