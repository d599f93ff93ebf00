namespace MeteorsWeather.Utils;

public static class MathUtils
{
    // Where value lies from a to b, without clamping it to [0, 1]
    public static float InverseLerpUnclamped(float a, float b, float value) => (value - a) / (b - a);
}
