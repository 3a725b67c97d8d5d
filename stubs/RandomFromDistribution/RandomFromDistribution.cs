// Stand-in for the Random From Distributions asset (plus the game's BUSSIDRandomIndex): random numbers drawn from UnityEngine.Random.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class RandomFromDistribution
{
    /// <summary>
    /// A normal draw centred between min and max with the range spanning six standard deviations,
    /// redrawn until it falls inside [min, max].
    /// </summary>
    public static float RandomRangeNormalDistribution(float min, float max)
    {
        if (max <= min)
            return min;
        float mean = (min + max) / 2f;
        float sigma = (max - min) / 6f;
        while (true)
        {
            float u1 = 1f - UnityEngine.Random.value;
            float u2 = UnityEngine.Random.value;
            float normal = (float)(Math.Sqrt(-2.0 * Math.Log(Math.Max(u1, 1e-7f))) * Math.Cos(2.0 * Math.PI * u2));
            float x = mean + sigma * normal;
            if (x >= min && x <= max)
                return x;
        }
    }

    /// <summary>An index into weights, each picked with probability weight / sum of weights.</summary>
    public static int RandomChoiceFollowingDistribution(List<float> weights)
    {
        float total = 0f;
        foreach (float w in weights)
            total += Math.Max(w, 0f);
        float r = UnityEngine.Random.value * total;
        int last = -1;
        for (int i = 0; i < weights.Count; i++)
        {
            if (weights[i] <= 0f)
                continue;
            last = i;
            if (r < weights[i])
                return i;
            r -= weights[i];
        }
        return last >= 0 ? last : UnityEngine.Random.Range(0, weights.Count);
    }

    /// <summary>A uniform integer from min to max, both included (callers pass Length - 1 as max).</summary>
    public static int BUSSIDRandomIndex(int min, int max)
    {
        return UnityEngine.Random.Range(min, max + 1);
    }
}
