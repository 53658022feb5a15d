using System;
using UnityEngine;

/// <summary>
/// Keeps the orthographic camera at zoom levels where a track is a whole number of screen pixels
/// high, and snaps panning to a matching grid.
/// </summary>
public class BoardCamera : MonoBehaviour
{
    public float moveSpeedMinZoom;
    public float moveSpeedMaxZoom;

    private int? trackPixelHeight;
    private Vector3 panRemainder;

    public static float Zoom
    {
        get { return Camera.main.orthographicSize; }
        private set { Camera.main.orthographicSize = value; }
    }

    private static Vector3 CameraPosition
    {
        get { return Camera.main.transform.position; }
        set { Camera.main.transform.position = value; }
    }

    void Update ()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0)
            AdjustZoom(scroll);

        float xDelta = Input.GetAxis("Horizontal");
        float zDelta = Input.GetAxis("Vertical");
        if (xDelta != 0 || zDelta != 0)
            AdjustPosition(xDelta, zDelta);
    }

    private void AdjustPosition(float xDelta, float zDelta)
    {
        var translate = new Vector3(xDelta, 0, zDelta).normalized;
        float stepCount = Mathf.Max(Mathf.Abs(xDelta), Mathf.Abs(zDelta));
        // The direction is normalized, then scaled by the larger axis input, so a diagonal move is
        // never faster than a full press on one axis. The speed goes from moveSpeedMinZoom at the
        // smallest zoom (4 pixels per track) to moveSpeedMaxZoom at the largest (1 pixel per track).
        float zoomLevel = Mathf.InverseLerp(OrtographicSizeForTrackWidth(4), OrtographicSizeForTrackWidth(1), Zoom);
        float speed = Mathf.Lerp(moveSpeedMinZoom, moveSpeedMaxZoom, zoomLevel) * stepCount * Time.deltaTime;
        // What the snapping drops is kept for the next step, so moves smaller than the grid add up.
        Vector3 position = CameraPosition + panRemainder + translate * speed;
        CameraPosition = PixelPerfectPosition(position);
        panRemainder = position - CameraPosition;
    }


    private void AdjustZoom (float delta) {
        // The pixel height is read from the current zoom on each step, since a level load resets
        // the zoom.
        trackPixelHeight = (int)Math.Round(TrackPixelHeight(Zoom));
        trackPixelHeight += Math.Sign(delta);

        // Zoom is limited to 1 to 4 pixels per track, the range the alignment table below handles
        // explicitly.
        if (trackPixelHeight > 4)
            trackPixelHeight = 4;
        if (trackPixelHeight < 1)
            trackPixelHeight = 1;
        Zoom = OrtographicSizeForTrackWidth(trackPixelHeight.Value);
        // Re-snap after zooming, since the alignment grid depends on the new pixel height.
        CameraPosition = PixelPerfectPosition(CameraPosition);
    }



    public static Vector3 PixelPerfectPosition (Vector3 position)
    {
        float z = position.z;
        float x = position.x;
        int trackPixelHeight = (int)TrackPixelHeight(Camera.main.orthographicSize);
        // Grid step and offset for each pixel height; other heights use a grid of that height
        // offset by half of it.
        switch (trackPixelHeight)
        {
            case 1:
                x = Align(x, 8, 2);
                z = Align(z, 8, 2);
                break;
            case 2:
                x = Align(x, 4, 0);
                z = Align(z, 4, 0);
                break;
            case 3:
                x = Align(x, 8, 6);
                z = Align(z, 8, 4);
                break;
            case 4:
                x = Align(x, 2, 1);
                z = Align(z, 2, 0);
                break;
            default:
                x = Align(x, trackPixelHeight, trackPixelHeight / 2);
                z = Align(z, trackPixelHeight, trackPixelHeight / 2);
                break;
        }
        return new Vector3(x, position.y, z);
    }

    public static float PixelPerfectZoom(float orthographicSize)
    {
        float trackPixelHeight = TrackPixelHeight(orthographicSize);
        int rounded = (int) Math.Round(trackPixelHeight);
        return OrtographicSizeForTrackWidth(rounded);
    }

    /// <summary>
    /// Floors x onto the grid o + k*b. Example: x = 13, b = 8, o = 2 gives floor(11 / 8) = 1, so
    /// 10.
    /// </summary>
    private static float Align(float x, int b, int o)
    {
        x -= o;
        x /= b;
        int y = (int)Math.Floor(x);
        return y * b + o;
    }

    private static float OrtographicSizeForTrackWidth(int trackWidth) {
        // Inverse of TrackPixelHeight. Example: screen height 1080 and 2 px gives 1080 * 4 / 2 =
        // 2160.
        return Screen.height * 8f / 2f / trackWidth;
    }

    public static float TrackPixelHeight(float orthographicSize)
    {
        return Screen.height * 8f / 2f / orthographicSize;
    }
}
