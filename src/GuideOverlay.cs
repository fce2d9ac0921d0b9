/*
 * Draws photo-composition guides over the screen with IMGUI: a dimmed surround with a border for
 * an optional frame, a rule-of-thirds grid, and a roll level line. Draw reads the session's guide
 * settings, builds a 1x1 white texture on first use, and draws each shape as a tinted Fill of that
 * texture. The grid follows the frame when one is set and covers the whole screen otherwise.
 */
using AskaPhotoMod.Core;
using UnityEngine;

namespace AskaPhotoMod;

internal sealed class GuideOverlay
{
    private const float LineWidth = 2f;
    /// <summary>
    /// Roll in degrees counted as level; the comparison is strict and uses the absolute value, so
    /// -0.2 is green and 0.3 is not.
    /// </summary>
    private const float LevelTolerance = 0.25f;
    /// <summary>
    /// Pixel length of the fixed ticks at the left and right edges that mark the horizon height.
    /// </summary>
    private const float TickLength = 60f;

    private static readonly Color Dim = new(0f, 0f, 0f, 0.6f);
    private static readonly Color Line = new(1f, 1f, 1f, 0.75f);
    private static readonly Color Tilted = new(1f, 0.82f, 0.45f, 0.95f);
    private static readonly Color Level = new(0.45f, 1f, 0.55f, 0.95f);

    /// <summary>
    /// Shared by every Fill and created lazily in Draw.
    /// </summary>
    private Texture2D? _white;

    public void Draw(PhotoModeSession session)
    {
        GuideSettings guides = session.Guides;
        // With no guide enabled, no texture is created and GUI state is left untouched.
        if (!guides.Grid && !guides.Level && guides.Frame == null)
        {
            return;
        }

        if (_white == null)
        {
            _white = new Texture2D(1, 1);
            _white.SetPixel(0, 0, Color.white);
            _white.Apply();
            // HideAndDontSave keeps the texture out of the hierarchy, out of saving and out of
            // unused-asset unloading.
            _white.hideFlags = HideFlags.HideAndDontSave;
        }

        //Drawn in plain screen pixels, without the GUI scaling matrix.
        Matrix4x4 saved = GUI.matrix;
        Color savedColor = GUI.color;
        GUI.matrix = Matrix4x4.identity;

        float width = Screen.width;
        float height = Screen.height;
        Rect frame = new(0f, 0f, width, height);

        if (guides.Frame != null)
        {
            GuideRect fitted = guides.Frame.FitInside(Screen.width, Screen.height);
            frame = new Rect(fitted.X, fitted.Y, fitted.Width, fitted.Height);
            DrawFrame(frame, width, height);
        }

        if (guides.Grid)
        {
            DrawGrid(frame);
        }

        if (guides.Level)
        {
            DrawLevel(session.RollDegrees, width, height);
        }

        // Fill leaves GUI.color at its last tint, so both values are restored for any GUI drawing
        // that follows.
        GUI.color = savedColor;
        GUI.matrix = saved;
    }

    private void DrawFrame(Rect frame, float screenWidth, float screenHeight)
    {
        // The top and bottom bands span the full width, but the side bands span only the frame's
        // height, so the corners are not dimmed twice.
        Fill(new Rect(0f, 0f, screenWidth, frame.y), Dim);
        Fill(new Rect(0f, frame.yMax, screenWidth, screenHeight - frame.yMax), Dim);
        Fill(new Rect(0f, frame.y, frame.x, frame.height), Dim);
        Fill(new Rect(frame.xMax, frame.y, screenWidth - frame.xMax, frame.height), Dim);

        // Border lines sit inside the frame edges, each LineWidth thick.
        Fill(new Rect(frame.x, frame.y, frame.width, LineWidth), Line);
        Fill(new Rect(frame.x, frame.yMax - LineWidth, frame.width, LineWidth), Line);
        Fill(new Rect(frame.x, frame.y, LineWidth, frame.height), Line);
        Fill(new Rect(frame.xMax - LineWidth, frame.y, LineWidth, frame.height), Line);
    }

    private void DrawGrid(Rect area)
	{
		for (int step = 1; step <= 2; step++)
		{
			// Lines fall at one third and two thirds, centred by subtracting half the width; for a
			// 1920-wide area at x 0, they fall at x 639 and 1279.
			Fill(new Rect(area.x + area.width * step / 3f - LineWidth / 2f, area.y, LineWidth, area.height), Line);
			Fill(new Rect(area.x, area.y + area.height * step / 3f - LineWidth / 2f, area.width, LineWidth), Line);
		}
	}

    private void DrawLevel(float rollDegrees, float screenWidth, float screenHeight)
    {
        float centerX = screenWidth / 2f;
        float centerY = screenHeight / 2f;
        // The ticks stay horizontal as a reference against which the rotated line shows the tilt.
        Fill(new Rect(0f, centerY - LineWidth / 2f, TickLength, LineWidth), Line);
        Fill(new Rect(screenWidth - TickLength, centerY - LineWidth / 2f, TickLength, LineWidth), Line);

        //Rotated about the screen centre by the roll; green once the roll is within tolerance.
        Matrix4x4 saved = GUI.matrix;
        GUIUtility.RotateAroundPivot(rollDegrees, new Vector2(centerX, centerY));
        // The centre line is half the screen wide, from x 480 to 1440 on a 1920 screen.
        Fill(new Rect(centerX - screenWidth / 4f, centerY - LineWidth / 2f, screenWidth / 2f, LineWidth),
            Mathf.Abs(rollDegrees) < LevelTolerance ? Level : Tilted);
        GUI.matrix = saved;
    }

    private void Fill(Rect rect, Color color)
    {
        // The tint stays in GUI.color after the call; Draw restores it at the end.
        GUI.color = color;
        GUI.DrawTexture(rect, _white);
    }
}
