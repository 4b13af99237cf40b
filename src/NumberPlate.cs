/*
 * Shows an integer on child digit renderers by pointing each one at a cell of a digit texture
 * atlas through one shared MaterialPropertyBlock. Awake caches the renderers and property ID, so
 * it must run before setNumber.
 */
using UnityEngine;

public class NumberPlate : MonoBehaviour
{
    private MeshRenderer[] digits;
    private MaterialPropertyBlock materialPropertyBlock;
    private int mainTexOffsetPropertyID;

    protected virtual void Awake()
    {
        materialPropertyBlock = new MaterialPropertyBlock();
        mainTexOffsetPropertyID = Shader.PropertyToID("_MainTex_ST");
        digits = this.GetComponentsInChildren<MeshRenderer>();
        foreach (Renderer digit in digits)
            digit.sortingOrder = -10;
    }

    public void setNumber(int number)
    {
        // Reduces the value modulo 10^n - 1 for n digits. With 3 digits, 42 stays 42 and is
        // written as 0, 4, 2 from the first renderer to the last.
        number %= Mathf.RoundToInt(Mathf.Pow(10f, (float) digits.Length)) - 1;
        for (int index = 0; index < digits.Length - 1; ++index)
        {
            int digit = number / Mathf.RoundToInt(Mathf.Pow(10f, (float) (digits.Length - 1 - index))) % 10;
            setDigit(index, digit);
        }
        setDigit(digits.Length - 1, number % 10);
    }

    private void setDigit(int index, int digit)
    {
        // Reading the existing block first keeps any other properties already set on that
        // renderer.
        digits[index].GetPropertyBlock(materialPropertyBlock);

        int row = digit / 3;
        int column = digit - row * 3;
        // The atlas is 3 columns wide. Digit 7 gives row 2 and column 1, so the offset is (1/3, 1
        // - 2/6).
        materialPropertyBlock.SetVector(mainTexOffsetPropertyID, new Vector4(1f, 1f, (float) column / 3f, 1f - (float) row / 6f));

        digits[index].SetPropertyBlock(materialPropertyBlock);
    }
}
