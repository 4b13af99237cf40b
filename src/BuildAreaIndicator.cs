/*
 * Outlines a rectangle of sizeX by sizeZ, centred on this object, using four border objects.
 * Awake, OnValidate and setSize all call updateBorders, so the borders follow the size whether it
 * is changed in the inspector or from code.
 */
using UnityEngine;

public class BuildAreaIndicator : MonoBehaviour {
    [SerializeField] private float sizeX = 1.0f;
    [SerializeField] private float sizeZ = 1.0f;
  
    [SerializeField] private float borderWidth = 0.04f;
    [SerializeField] private float borderHeight = 0.02f;
    
    [SerializeField] private GameObject borderXMin;
    [SerializeField] private GameObject borderXMax;
    [SerializeField] private GameObject borderZMin;
    [SerializeField] private GameObject borderZMax;
    
    private void Awake() {
        this.updateBorders();
    }

    private void OnValidate() {
        this.updateBorders();
    }

    public void setSize(float x, float z) {
        this.sizeX = x;
        this.sizeZ = z;
        this.updateBorders();
    }

    private void updateBorders() {
        // Borders on the X sides run along Z, and borders on the Z sides run along X. Each length
        // adds one borderWidth so the ends overlap at the corners. For example, a size of 1 gives
        // a length of 1.04.
        this.borderXMin.transform.localScale = new Vector3(this.borderWidth, this.borderHeight, this.sizeZ + this.borderWidth);
        this.borderXMax.transform.localScale = new Vector3(this.borderWidth, this.borderHeight, this.sizeZ + this.borderWidth);
        this.borderZMin.transform.localScale = new Vector3(this.sizeX + this.borderWidth, this.borderHeight, this.borderWidth);
        this.borderZMax.transform.localScale = new Vector3(this.sizeX + this.borderWidth, this.borderHeight, this.borderWidth);
        
        // Each border is centred on its edge at plus or minus half the size. For example, sizeX 3
        // places the X borders at x = -1.5 and 1.5.
        this.borderXMin.transform.localPosition = new Vector3(-this.sizeX / 2, 0, 0);
        this.borderXMax.transform.localPosition = new Vector3(this.sizeX / 2, 0, 0);
        this.borderZMin.transform.localPosition = new Vector3(0, 0, -this.sizeZ / 2);
        this.borderZMax.transform.localPosition = new Vector3(0, 0, this.sizeZ / 2);
    }
}
