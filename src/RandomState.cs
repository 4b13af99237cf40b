/*
 * A seedable pseudo-random generator whose entire state is two 64-bit words, so the same words
 * plus the same calls give the same numbers. Every public draw goes through value, which advances
 * the words, counts the call in randomMethodCalls and folds a per-method number into
 * callersHashCode. The count and hash therefore change with both how many draws are made and which
 * methods make them. When logCalls is set, each draw also builds a text line tagged with the logic
 * tick and the shared instance.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

public class RandomState : SerializedRawObject
{
    /// <summary>
    /// Only the two state words carry [Serialized]; the counters and logCalls are not part of it.
    /// </summary>
    [Serialized]
    public ulong _seed1 { get; private set; }

    [Serialized]
    public ulong _seed2 { get; private set; }

    public int randomMethodCalls { get; private set; }

    public int callersHashCode { get; private set; }

    private void addCallersHash(int callersHash)
    {
        // The new number is multiplied by 397 and xored into the running hash; since callers pass
        // the call count times a fixed factor, both order and kind of draws matter.
        this.callersHashCode = callersHash * 397 ^ this.callersHashCode;
    }

    public void resetMethodCallsAndHashCode()
    {
        this.randomMethodCalls = 0;
        this.callersHashCode = 0;
    }

    public RandomState() : this((ulong)System.DateTime.Now.Ticks)
    {
    }

    public RandomState(ulong seed)
    {
        this.setSeed(seed);
    }

    public void setSeed(int seed)
    {
        // A negative int sign-extends when cast, so setSeed(-1) seeds with ulong.MaxValue.
        this.setSeed((ulong)seed);
    }

    public void setSeed(ulong seed1, ulong seed2)
    {
        this._seed1 = seed1;
        this._seed2 = seed2;
    }

    public void setSeed(ulong seed)
    {
        // Spreads one seed over both words: each comes from the seed offset by one or two steps of
        // the same constant, then passes through two xor-shift-multiply rounds and a final
        // xor-shift.
        ulong mixed = seed + 11400714819323198485UL;
        mixed = (mixed ^ mixed >> 30) * 13787848793156543929UL;
        mixed = (mixed ^ mixed >> 27) * 10723151780598845931UL;
        this._seed1 = mixed ^ mixed >> 31;
        mixed = seed + 11400714819323198485UL + 11400714819323198485UL;
        mixed = (mixed ^ mixed >> 30) * 13787848793156543929UL;
        mixed = (mixed ^ mixed >> 27) * 10723151780598845931UL;
        this._seed2 = mixed ^ mixed >> 31;
    }

    private static ulong rotl(ulong x, int k)
    {
        return x << k | x >> 64 - k;
    }

    private ulong getNextULong()
    {
        ulong state0 = this._seed1;
        ulong state1 = this._seed2;
        // The output is the sum of the two words before they step; the remaining lines advance the
        // state for the next call.
        ulong result = state0 + state1;
        state1 ^= state0;
        this._seed1 = (RandomState.rotl(state0, 55) ^ state1 ^ state1 << 14);
        this._seed2 = RandomState.rotl(state1, 36);
        return result;
    }

    public float value
    {
        get
        {
            // Dividing by 2^64 puts results in [0, 1]; the roundings can turn draws near
            // ulong.MaxValue into exactly 1, which Range(int) folds back.
            float sample = (float)((double)this.getNextULong() / 1.8446744073709552E+19);
            this.randomMethodCalls++;
            this.addCallersHash(this.randomMethodCalls * 1249172512);
            if (this.logCalls)
            {
                this.logRandomGeneratorCall("value:" + sample.ToString("R", CultureInfo.InvariantCulture));
            }
            return sample;
        }
    }

    public Vector2 insideUnitCircle
    {
        get
        {
            // The square root of a uniform draw spreads points evenly over the disc's area; this
            // getter adds three counts, two from value and its own.
            float radius = Mathf.Sqrt(this.value);
            float angle = this.value * 2f * 3.14159274f;
            this.randomMethodCalls++;
            this.addCallersHash(this.randomMethodCalls * 102486861);
            if (this.logCalls)
            {
                this.logRandomGeneratorCall("insideUnitCircle t:" + angle.ToString("R", CultureInfo.InvariantCulture) + " r:" + radius.ToString("R", CultureInfo.InvariantCulture));
            }
            return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
        }
    }

    public Vector3 insideUnitSphere
    {
        get
        {
            // acos(2u - 1) spreads directions evenly over the sphere and the cube root spreads
            // radii evenly by volume; this getter adds four counts.
            float azimuthDraw = this.value;
            float polarDraw = this.value;
            float azimuth = azimuthDraw * 2f * 3.14159274f;
            float polar = Mathf.Acos(2f * polarDraw - 1f);
            float radius = Mathf.Pow(Mathf.Abs(this.value), 0.333333343f);
            float sinAzimuth = Mathf.Sin(azimuth);
            float cosAzimuth = Mathf.Cos(azimuth);
            float sinPolar = Mathf.Sin(polar);
            float cosPolar = Mathf.Cos(polar);
            float x = radius * sinPolar * cosAzimuth;
            float y = radius * sinPolar * sinAzimuth;
            float z = radius * cosPolar;
            this.randomMethodCalls++;
            this.addCallersHash(this.randomMethodCalls * 958125185);
            if (this.logCalls)
            {
                this.logRandomGeneratorCall(string.Concat(new string[]
                {
                    "insideUnitSphere ",
                    x.ToString("R", CultureInfo.InvariantCulture),
                    ":",
                    y.ToString("R", CultureInfo.InvariantCulture),
                    ":",
                    z.ToString("R", CultureInfo.InvariantCulture)
                }));
            }
            return new Vector3(x, y, z);
        }
    }

    public float Range(float min, float max)
    {
        // min + max is truncated to int for the hash, so Range(0.2f, 0.4f) and Range(0f, 0.9f) use
        // the same multiplier. A value of 1 returns exactly max.
        float span = max - min;
        float result = this.value * span + min;
        this.randomMethodCalls++;
        this.addCallersHash(this.randomMethodCalls * (25959182 + (int)(min + max) * 12402));
        if (this.logCalls)
        {
            this.logRandomGeneratorCall(string.Concat(new string[]
            {
                "Range(float) ",
                min.ToString("R", CultureInfo.InvariantCulture),
                ", ",
                max.ToString("R", CultureInfo.InvariantCulture),
                " = ",
                result.ToString("R", CultureInfo.InvariantCulture)
            }));
        }
        return result;
    }

    public int Range(int min, int max)
    {
        // An empty range returns min without drawing, so the state words do not advance and only
        // one count is added.
        if (min == max)
        {
            this.randomMethodCalls++;
            this.addCallersHash(this.randomMethodCalls * (12459125 + min + max));
            if (this.logCalls)
            {
                this.logRandomGeneratorCall(string.Concat(new string[]
                {
                    "Range(int) ",
                    min.ToString(),
                    ", ",
                    max.ToString(),
                    " = ",
                    min.ToString()
                }));
            }
            return min;
        }
        // For Range(0, 3), a value of 0.5 gives 1.5 and floors to 1, while 1.0 gives 3, which is
        // folded to 0. This path adds three counts.
        int result = Mathf.FloorToInt(this.Range((float)min, (float)max));
        if (result == max)
        {
            result = min;
        }
        this.randomMethodCalls++;
        this.addCallersHash(this.randomMethodCalls * (12459125 + min + max));
        if (this.logCalls)
        {
            this.logRandomGeneratorCall(string.Concat(new string[]
            {
                "Range(int) ",
                min.ToString(),
                ", ",
                max.ToString(),
                " = ",
                result.ToString()
            }));
        }
        return result;
    }

    private void logRandomGeneratorCall(string msg)
    {
        if (GameController.Instance == null || !this.logCalls)
        {
            return;
        }
        string logLine = string.Concat(new string[]
        {
            "Logic Tick #",
            CommandController.Instance.logicTickCount().ToString(),
            " ",
            msg,
            " random caller state ",
            this.randomMethodCalls.ToString(),
            " / ",
            this.callersHashCode.ToString()
        });
        // Tags the line by identity with RandomGenerator's current instances; a state replaced by
        // cleanup no longer matches and gets the thread-name tag.
        if (this == RandomGenerator.__ai)
        {
            logLine = "[RANDOM:AI] " + logLine;
        }
        else if (this == RandomGenerator.__main)
        {
            logLine = "[RANDOM:MAIN] " + logLine;
        }
        else if (this == RandomGenerator.__pathfinding)
        {
            logLine = "[RANDOM:PATHFINDING] " + logLine;
        }
        else if (this == RandomGenerator.NonSynchronized)
        {
            logLine = "[RANDOM:NONSYNCHRONIZED] " + logLine;
        }
        else
        {
            logLine = "[RANDOM:UNKNOWN(" + Thread.CurrentThread.Name + ")] " + logLine;
        }
    }

    /// <summary>
    /// Set by RandomGenerator.Instance from the Global stack-trace flags each time a thread binds.
    /// </summary>
    public bool logCalls;
}
