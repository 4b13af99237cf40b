/*
 * Color in CIELAB space with conversions to and from Unity sRGB colors, using the D65 reference
 * white. FromColor linearizes sRGB, converts to XYZ, then to L, a, b; ToColor runs the inverse
 * steps. The random palette generator relies on Distance and the conversions to space colors apart
 * perceptually, and Lerp blends colors in Lab space. Equality compares the three floats exactly.
 */
using System;
using UnityEngine;

[Serializable]
public struct LABColor {

    private float L;
    private float A;
    private float B;

    public LABColor(float l, float a, float b) : this() {
        this.l = l;
        this.a = a;
        this.b = b;
    }

    /// <summary>
    /// Delegates to FromColor and copies the three channels, as a struct constructor cannot assign
    /// this from a method result.
    /// </summary>
    public LABColor(Color col) : this() {
        LABColor dummy = LABColor.FromColor(col);
        this.l = dummy.l;
        this.a = dummy.a;
        this.b = dummy.b;
    }

    public float l {
        get { return L; }
        set { L = value; }
    }

    public float a {
        get { return A; }
        set { A = value; }
    }

    public float b {
        get { return B; }
        set { B = value; }
    }

    public static LABColor Lerp(LABColor a, LABColor b, float t) {
        return new LABColor(
            Mathf.Lerp(a.l, b.l, t),
            Mathf.Lerp(a.a, b.a, t),
            Mathf.Lerp(a.b, b.b, t));
    }

    /// <summary>
    /// Converts both colors to Lab, interpolates there and converts back, so the blend follows Lab
    /// space rather than straight RGB.
    /// </summary>
    public static Color Lerp(Color a, Color b, float t)
    {
        return LABColor.Lerp(LABColor.FromColor(a), LABColor.FromColor(b), t).ToColor();
    }

    /// <summary>
    /// Plain Euclidean distance over L, a and b (the CIE76 color difference).
    /// </summary>
    public static float Distance(LABColor a, LABColor b) {
        return Mathf.Sqrt(Mathf.Pow(a.l - b.l, 2) + Mathf.Pow(a.a - b.a, 2) + Mathf.Pow(a.b - b.b, 2));
    }

    public static LABColor FromColor(Color c) {
        //using observer = 2?, illuminant = d65

        const float ref_X = 0.9505f;
        const float ref_Y = 1.000f;
        const float ref_Z = 1.089f;

        float R = c.r;
        float G = c.g;
        float B = c.b;

        // sRGB linearisation with a 2.4 exponent; values at or below 0.04045 use the linear
        // segment.
        float var_R = (R > 0.04045f) ? Mathf.Pow((R + 0.055f) / 1.055f, 2.4f) : (R / 12.92f);
        float var_G = (G > 0.04045f) ? Mathf.Pow((G + 0.055f) / 1.055f, 2.4f) : (G / 12.92f);
        float var_B = (B > 0.04045f) ? Mathf.Pow((B + 0.055f) / 1.055f, 2.4f) : (B / 12.92f);

        // Linear RGB to XYZ; white (1,1,1) gives X ≈ 0.9505, Y = 1.0, Z = 1.089, which equals the
        // reference white.
        float X = var_R * 0.4124f + var_G * 0.3576f + var_B * 0.1805f;
        float Y = var_R * 0.2126f + var_G * 0.7152f + var_B * 0.0722f;
        float Z = var_R * 0.0193f + var_G * 0.1192f + var_B * 0.9505f;

        // XYZ is clamped into 0 up to the reference white, so later normalized values stay within
        // 0..1.
        X = (X > ref_X) ? ref_X : ((X < 0) ? 0 : X);
        Y = (Y > ref_Y) ? ref_Y : ((Y < 0) ? 0 : Y);
        Z = (Z > ref_Z) ? ref_Z : ((Z < 0) ? 0 : Z);

        LABColor lab = new LABColor(0, 0, 0);

        float xx = X / ref_X;
        float yy = Y / ref_Y;
        float zz = Z / ref_Z;
        // Cube root above 0.008856, linear segment below it; zero maps to 16/116, which gives L =
        // 0, a = 0, b = 0 for black and L = 100, a = b = 0 for white.
        xx = (xx > 0.008856f) ? Mathf.Pow(xx, 1 / 3f) : (7.787f * xx + 16f / 116f);
        yy = (yy > 0.008856f) ? Mathf.Pow(yy, 1 / 3f) : (7.787f * yy + 16f / 116f);
        zz = (zz > 0.008856f) ? Mathf.Pow(zz, 1 / 3f) : (7.787f * zz + 16f / 116f);

        lab.l = (116 * yy) - 16;
        lab.a = 500 * (xx - yy);
        lab.b = 200 * (yy - zz);

        return lab;
    }

    public static Color ToColor(LABColor lab) {
         // using observer = 2?, illuminant = d65 
        const float ref_X = 0.9505f;
        const float ref_Y = 1.000f;
        const float ref_Z = 1.089f;
        // 24/116 is the cube root of the 0.008856 threshold in FromColor, so both directions
        // switch between cube and linear segment at the same point.
        const float e = 24 / 116f;

        float var_Y = (lab.l + 16f) / 116f;
        float var_X = var_Y + (lab.a / 500f);
        float var_Z = var_Y - (lab.b / 200f);

        float var_Xl = (var_X > e) ? ref_X * Mathf.Pow(var_X, 3) : ((var_X - 16f / 116f) * 3 * Mathf.Pow(24 / 116f, 2) * ref_X);
        float var_Yl = (var_Y > e) ? ref_Y * Mathf.Pow(var_Y, 3) : ((var_Y - 16f / 116f) * 3 * Mathf.Pow(24 / 116f, 2) * ref_Y);
        float var_Zl = (var_Z > e) ? ref_Z * Mathf.Pow(var_Z, 3) : ((var_Z - 16f / 116f) * 3 * Mathf.Pow(24 / 116f, 2) * ref_Z);

        // XYZ back to linear RGB, then gamma-encoded with the same 0.0031308 / 2.4 sRGB curve that
        // FromColor undoes.
        float var_R = var_Xl * 3.2410f - var_Yl * 1.5374f - var_Zl * 0.4986f;
        float var_G = -var_Xl * 0.9692f + var_Yl * 1.8760f + var_Zl * 0.0416f;
        float var_B = var_Xl * 0.0556f - var_Yl * 0.2040f + var_Zl * 1.0570f;

        var_R = (var_R <= 0.0031308f) ? 12.92f * var_R : 1.055f * Mathf.Pow(var_R, (1f / 2.4f)) - 0.055f;
        var_G = (var_G <= 0.0031308f) ? 12.92f * var_G : 1.055f * Mathf.Pow(var_G, (1f / 2.4f)) - 0.055f;
        var_B = (var_B <= 0.0031308f) ? 12.92f * var_B : 1.055f * Mathf.Pow(var_B, (1f / 2.4f)) - 0.055f;

        // Negative channels are clamped to 0; values above 1 are passed through to Color
        // unchanged.
        var_R = (var_R < 0) ? 0 : var_R;
        var_G = (var_G < 0) ? 0 : var_G;
        var_B = (var_B < 0) ? 0 : var_B;

        return new Color(var_R, var_G, var_B);
    }

    public override string ToString() {
        return "L:" + l.ToString() + " A:" + a.ToString() + " B:" + b.ToString();
    }

    public Color ToColor() {
        return LABColor.ToColor(this);
    }

    public override bool Equals(object obj)  {
		if((obj == null) || !GetType().Equals(obj.GetType()))  {
			return false;
		}else{     
            // Casting through == compares the three floats exactly, so tiny rounding differences
            // make two colors unequal.
            return (this == (LABColor)obj);
		}	
	}	
			
	public override int GetHashCode()  {
		// XOR of the channel hashes, so colors that are equal under == always share a hash.
		return l.GetHashCode()^a.GetHashCode()^b.GetHashCode();
	}
	
	public static bool operator == (LABColor item1, LABColor item2) {
		return (item1.l == item2.l && item1.a == item2.a && item1.b == item2.b);
	}	
			
	public static bool operator != (LABColor item1, LABColor item2) {
		return (item1.l != item2.l || item1.a != item2.a || item1.b != item2.b);
	}
}
