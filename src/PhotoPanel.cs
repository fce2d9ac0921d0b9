using System;
using System.Globalization;
using AskaPhotoMod.Core;
using UnityEngine;
using AskaShared.Game;

namespace AskaPhotoMod
{
    /// <summary>What a Photo Mode panel press asks the module to do.</summary>
    internal enum PanelAction
    {
        /// <summary>
        /// No press this frame.
        /// </summary>
        None,
        Capture,
        Exit,
        HidePanel,
        /// <summary>
        /// FullPauseOn and FullPauseOff report the state asked for; the panel does not change
        /// FullPause itself.
        /// </summary>
        FullPauseOn,
        FullPauseOff,
        /// <summary>
        /// SeasonPreset and WeatherPreset mean read ChosenSeason or ChosenWeather, where null
        /// returns to the game's own.
        /// </summary>
        SeasonPreset,
        WeatherPreset
    }

    /// <summary>
    /// Photo Mode's screen: a top bar of tabs and buttons, one column of controls for the
    /// chosen tab — Presets, Camera, Scene, Effects and Composition — and a bar of key hints at
    /// the bottom. The sizes are GUI points, scaled so the whole panel spans the screen height.
    /// </summary>
    internal sealed class PhotoPanel
    {
        /// <summary>
        /// The last foliage tint picked on the strip, kept while the tint is off.
        /// </summary>
        private float _tint;
        private Texture2D _background;
        private Texture2D _rule;
        private GUIStyle _button;
        private GUIStyle _selected;
        private GUIStyle _label;
        private GUIStyle _value;
        private GUIStyle _hint;
        private GUIStyle _slider;
        private GUIStyle _thumb;
        private GUIStyle _statusStyle;
        /// <summary>
        /// Index into TabKeys, from 0 to 4.
        /// </summary>
        private int _tab;
        private ValueText _gameLens;
        private ValueText _apertureOff;
        private const float DesignHeight = 1080f;
        private const float Margin = 16f;
        private const float BarHeight = 36f;
        private const float TabWidth = 120f;
        private const float ButtonGap = 8f;
        private const float ColumnWidth = 440f;
        private const float RowHeight = 34f;
        private const float HintHeight = 34f;
        /// <summary>
        /// 16 + 36 + 16 = 68 points.
        /// </summary>
        private const float TopBarBottom = Margin + BarHeight + Margin;
        /// <summary>
        /// 1080 − 16 − 34 − 8 = 1022. The hint bar's 58-point backdrop reaches the screen's bottom
        /// edge.
        /// </summary>
        private const float HintBarTop = DesignHeight - Margin - HintHeight - Margin / 2f;
        private const int PresetsTab = 0;
        private const int CameraTab = 1;
        private const int SceneTab = 2;
        private const int EffectsTab = 3;
        private const int CompositionTab = 4;
        private const float LabelWidth = 150f;
        private const float ValueWidth = 120f;
        /// <summary>
        /// Order must match PresetsTab to CompositionTab (0–4), since _tab indexes both.
        /// </summary>
        private static readonly string[] TabKeys =
        {
            "tab.presets", "tab.camera", "tab.scene", "tab.effects", "tab.composition"
        };

        private Rect _column;
        // Preset rows use fixed game Photo Mode settings, not a user preset.
        private static readonly LensPreset[] Presets =
        {
            LensPreset.Landscape,
            LensPreset.Portrait,
            LensPreset.Macro
        };

        /// <summary>
        /// Indexed by (int)Season, so the order must follow the Season enum.
        /// </summary>
        private static readonly string[] SeasonKeys =
        {
            "season.winter", "season.spring", "season.summer", "season.autumn"
        };

        /// <summary>
        /// Order must match Subjects.All; each label is looked up by the subject's index.
        /// </summary>
        private static readonly string[] HideKeys =
        {
            "label.hide_player", "label.hide_villagers", "label.hide_creatures"
        };

        /// <summary>
        /// Enum.GetValues lists the values sorted by number, and WeatherKey must name every one of
        /// them or Refresh throws.
        /// </summary>
        private static readonly WeatherPreset[] WeatherPresets = Enum.GetValues<WeatherPreset>();

        private readonly GUIContent[] _presetNames = new GUIContent[Presets.Length];
        private readonly GUIContent[] _presetLenses = new GUIContent[Presets.Length];
        private readonly GUIContent _gameLensName = new GUIContent();

        // Hoisted out of OnGUI: these labels never change, and allocating GUIContents
        // every frame churns the GC.
        private readonly GUIContent _focalLengthLabel = new GUIContent();
        private readonly GUIContent _apertureLabel = new GUIContent();
        private readonly GUIContent _focusDistanceLabel = new GUIContent();
        private readonly GUIContent _rollLabel = new GUIContent();
        private readonly ValueText _focalLength = new ValueText("{0:0} mm");
        private readonly ValueText _aperture = new ValueText("f/{0:0.#}");
        private readonly ValueText _focusDistance = new ValueText("{0:0.##} m");
        private readonly ValueText _roll = new ValueText("{0:0.#}°");
        private readonly GUIContent _setByTiltShift = new GUIContent();
        private readonly GUIContent _tiltShiftBlurLabel = new GUIContent();
        private readonly ValueText _tiltShiftBlur = new ValueText("{0:0}%");
        private readonly GUIContent _timeOfDayLabel = new GUIContent();
        private readonly GUIContent _fogLabel = new GUIContent();
        private readonly GUIContent _exposureLabel = new GUIContent();
        private readonly ValueText _timeOfDay = new ValueText(PhotoModeSession.ClockTime);
        /// <summary>
        /// Three sections: positive with a plus sign, negative with a minus, and zero shown as
        /// plain "0".
        /// </summary>
        private readonly ValueText _exposure = new ValueText("{0:+0.0;-0.0;0} EV");

        // Whole minutes, so the clock ticks as neat 5-minute steps and lands exactly on
        // midnight, where the day begins.
        private const float TimeStep = 5f / 60f;

        /// <summary>The last whole 5-minute step before the day wraps back to midnight.</summary>
        private const float LastTimeOfDay = 23f + 55f / 60f;
        private ValueText _fog;
        private readonly GUIContent[] _effectLabels = new GUIContent[LensEffects.All.Length];
        private readonly ValueText[] _effectValues = new ValueText[LensEffects.All.Length];

        /// <summary>The most fog the slider sets, as a multiple of the game's own.</summary>
        private const float MaxFog = 16f;

        /// <summary>
        /// The volumetric-fog slider's span past the game's 0–1: the slider's second half
        /// doubles the fog step by step up to 16x (<see cref="FogDoublings"/> of log2 16).
        /// </summary>
        private static readonly float FogDoublings = Mathf.Log(MaxFog, 2f);

        private readonly GUIContent[] _tabs = new GUIContent[TabKeys.Length];
        private static readonly CaptureSize[] Sizes =
        {
            CaptureSize.X1,
            CaptureSize.X2,
            CaptureSize.X4
        };

        private readonly GUIContent[] _sizes = new GUIContent[Sizes.Length];
        private readonly GUIContent _grid = new GUIContent();
        private readonly GUIContent _hide = new GUIContent();
        private readonly GUIContent _capture = new GUIContent();
        private readonly GUIContent _exit = new GUIContent();
        /// <summary>
        /// All field initializers, including the arrays declared below this constructor, run before
        /// its body, so every array filled here already exists.
        /// </summary>
        public PhotoPanel()
        {
            for (int i = 0; i < _tabs.Length; i++)
            {
                _tabs[i] = new GUIContent();
            }
            for (int i = 0; i < LensEffects.All.Length; i++)
            {
                _effectLabels[i] = new GUIContent();
                _effectValues[i] = new ValueText("{0:0.00}");
            }
            for (int i = 0; i < Sizes.Length; i++)
            {
                // The face is the size's numeric value followed by "x".
                _sizes[i] = new GUIContent((int)Sizes[i] + "x");
            }
            for (int i = 0; i < Presets.Length; i++)
            {
                var lens = LensPresets.Lens(Presets[i]);
                _presetNames[i] = new GUIContent();
                // Built once with the invariant culture, so the decimal point is "." in every
                // locale. Only the row names are translated.
                _presetLenses[i] = new GUIContent(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:0} mm   f/{1:0.#}   {2:0.##} m",
                    lens.FocalLength,
                    lens.Aperture,
                    lens.FocusDistance));
            }
            for (int i = 0; i < _shapes.Length; i++)
            {
                _shapes[i] = new GUIContent();
            }
            for (int i = 0; i < _weatherPresets.Length; i++)
            {
                _weatherPresets[i] = new GUIContent();
            }
            for (int i = 0; i < _seasons.Length; i++)
            {
                _seasons[i] = new GUIContent();
            }
            for (int i = 0; i < _hideLabels.Length; i++)
            {
                _hideLabels[i] = new GUIContent();
            }
        }
        private readonly GUIContent _captureSizeLabel = new GUIContent();
        private readonly GUIContent _fullPauseLabel = new GUIContent();
        private readonly GUIContent _seasonLabel = new GUIContent();
        private readonly GUIContent[] _seasons = new GUIContent[SeasonKeys.Length];
        private readonly GUIContent[] _hideLabels = new GUIContent[HideKeys.Length];
        private readonly GUIContent _hudLabel = new GUIContent();
        private readonly GUIContent _foliageTintLabel = new GUIContent();
        private readonly GUIContent _tintLabel = new GUIContent();
        private readonly ValueText _tintText = new ValueText("{0:0.00}");
        private readonly GUIContent _groundSnowLabel = new GUIContent();
        private readonly ValueText _groundSnow = new ValueText("{0:0.00}");
        private readonly GUIContent _weatherLabel = new GUIContent();
        private readonly GUIContent _gameForecast = new GUIContent();
        private readonly GUIContent[] _weatherPresets = new GUIContent[WeatherPresets.Length];
        private readonly GUIContent _strengthLabel = new GUIContent();
        private readonly ValueText _strength = new ValueText("{0:0.00}");
        private readonly GUIContent _gridLabel = new GUIContent();
        private readonly GUIContent _levelLabel = new GUIContent();
        private readonly GUIContent _frameLabel = new GUIContent();
        private readonly GUIContent _on = new GUIContent();
        private readonly GUIContent _off = new GUIContent();
        private readonly GUIContent[] _shapes = new GUIContent[StoreShape.All.Length];
        private readonly GUIContent _hints = new GUIContent();
        private readonly GUIContent _status = new GUIContent();

        /// <summary>The season the panel picked; the module applies it to the world.</summary>
        public Season? ChosenSeason { get; private set; }

        /// <summary>The weather preset the panel picked; the module applies it to the world.</summary>
        public WeatherPreset? ChosenWeather { get; private set; }

        /// <summary>The last action's result, shown at the panel's top right.</summary>
        public string Status
        {
            get => _status.text;
            set => _status.text = value;
        }

        /// <summary>
        /// Rebuilds the panel's words and key glyphs from what the player has now: language settings
        /// and rebound camera keys show on the very next Photo Mode activation rather than waiting for
        /// a restart.
        /// </summary>
        public void Refresh()
        {
            for (int i = 0; i < _tabs.Length; i++)
            {
                // Refresh must run before the first Draw. The GUIContents start with empty text,
                // and _gameLens, _apertureOff and _fog stay null until it runs, so drawing the
                // Presets, Camera or Scene column first would throw.
                _tabs[i].text = ModStrings.Get(TabKeys[i]);
            }
            _hide.text = ModStrings.Get("button.hide_interface",
                KeyName(Plugin.ConfigHidePanelKey.Value));
            _capture.text = ModStrings.Get("button.capture", KeyName(Plugin.ConfigCaptureKey.Value));
            _exit.text = ModStrings.Get("button.exit", KeyName(Plugin.ConfigPhotoModeKey.Value));
            _grid.text = ModStrings.Get("label.grid");

            for (int i = 0; i < Presets.Length; i++)
            {
                _presetNames[i].text = ModStrings.Get(PresetKey(Presets[i]));
            }
            _gameLensName.text = ModStrings.Get("value.game");

            string game = ModStrings.Get("value.game_lens");
            // The translated text is the format string, with {0} taking the game's focal length.
            _gameLens = new ValueText(game);
            string off = ModStrings.Get("value.off");
            // The lambda captures this language's word. Refresh builds a new ValueText so a
            // language change shows.
            _apertureOff = new ValueText(_ => off);
            _fog = new ValueText(FogText);
            _focalLengthLabel.text = ModStrings.Get("label.focal_length");
            _apertureLabel.text = ModStrings.Get("label.aperture");
            _focusDistanceLabel.text = ModStrings.Get("label.focus_distance");
            _exposureLabel.text = ModStrings.Get("label.exposure");
            _setByTiltShift.text = ModStrings.Get("value.set_by_tilt_shift");
            _tiltShiftBlurLabel.text = ModStrings.Get("label.tilt_shift_blur");
            _fullPauseLabel.text = ModStrings.Get("label.full_pause");
            _timeOfDayLabel.text = ModStrings.Get("label.time_of_day");
            _fogLabel.text = ModStrings.Get("label.fog");
            _seasonLabel.text = ModStrings.Get("label.season");
            for (int i = 0; i < _seasons.Length; i++)
            {
                _seasons[i].text = ModStrings.Get(SeasonKeys[i]);
            }
            _foliageTintLabel.text = ModStrings.Get("label.foliage_tint");
            _tintLabel.text = ModStrings.Get("label.tint");
            _groundSnowLabel.text = ModStrings.Get("label.ground_snow");
            _weatherLabel.text = ModStrings.Get("label.weather");
            _gameForecast.text = ModStrings.Get("weather.game_forecast");
            for (int i = 0; i < WeatherPresets.Length; i++)
            {
                _weatherPresets[i].text = ModStrings.Get(WeatherKey(WeatherPresets[i]));
            }
            _strengthLabel.text = ModStrings.Get("label.strength");
            for (int i = 0; i < _hideLabels.Length; i++)
            {
                _hideLabels[i].text = ModStrings.Get(HideKeys[i]);
            }
            _hudLabel.text = ModStrings.Get("label.show_hud");
            for (int i = 0; i < LensEffects.All.Length; i++)
            {
                _effectLabels[i].text = ModStrings.Get(EffectKey(LensEffects.All[i]));
            }
            _captureSizeLabel.text = ModStrings.Get("label.capture_size");
            _gridLabel.text = ModStrings.Get("label.grid");
            _levelLabel.text = ModStrings.Get("label.level_line");
            _frameLabel.text = ModStrings.Get("label.crop_presets");
            for (int i = 0; i < _shapes.Length; i++)
            {
                var shape = StoreShape.All[i];
                _shapes[i].text = ModStrings.Get(ShapeKey(shape)) + " " + shape.Width + "x" + shape.Height;
            }
            _rollLabel.text = ModStrings.Get("label.roll");
            _on.text = ModStrings.Get("value.on");
            // The same translated word as the aperture's "off" text.
            _off.text = off;

            string moveKeys = KeyName(Plugin.ConfigForwardKey.Value) + " "
                + KeyName(Plugin.ConfigLeftKey.Value) + " "
                + KeyName(Plugin.ConfigBackKey.Value) + " "
                + KeyName(Plugin.ConfigRightKey.Value);
            _hints.text = KeyName(KeyCode.Mouse0) + "  " + ModStrings.Get("hint.focus")
                + "        " + moveKeys + "  " + ModStrings.Get("hint.move")
                + "        " + KeyName(Plugin.ConfigAimKey.Value) + "  " + ModStrings.Get("hint.aim")
                + "        " + KeyName(Plugin.ConfigUpKey.Value) + "  " + ModStrings.Get("hint.up")
                + "        " + KeyName(Plugin.ConfigDownKey.Value) + "  " + ModStrings.Get("hint.down")
                + "        " + KeyName(Plugin.ConfigFasterKey.Value) + "  " + ModStrings.Get("hint.faster")
                + "        " + KeyName(Plugin.ConfigSlowerKey.Value) + "  " + ModStrings.Get("hint.slower");
        }

        /// <summary>
        /// A key's name for the panel: modifiers and mouse buttons by their translated names,
        /// every other key by Unity's own name.
        /// </summary>
        private static string KeyName(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.LeftControl:
                case KeyCode.RightControl: return ModStrings.Get("key.ctrl");
                case KeyCode.LeftShift:
                case KeyCode.RightShift: return ModStrings.Get("key.shift");
                case KeyCode.Mouse0: return ModStrings.Get("key.left_click");
                case KeyCode.Mouse1: return ModStrings.Get("key.right_mouse");
                case KeyCode.Mouse2: return ModStrings.Get("key.middle_mouse");
                // Every other key shows its KeyCode name, such as "W" or "Alpha1".
                default: return key.ToString();
            }
        }

        private static string PresetKey(LensPreset preset)
        {
            switch (preset)
            {
                case LensPreset.Landscape: return "preset.landscape";
                case LensPreset.Portrait: return "preset.portrait";
                case LensPreset.Macro: return "preset.macro";
                // Every entry of Presets needs a key here, or Refresh throws.
                default: throw new ArgumentOutOfRangeException(nameof(preset), preset, null);
            }
        }

        private static string EffectKey(LensEffect effect)
        {
            switch (effect)
            {
                case LensEffect.Vignette: return "effect.vignette";
                case LensEffect.FilmGrain: return "effect.film_grain";
                case LensEffect.LensDistortion: return "effect.lens_distortion";
                default: throw new ArgumentOutOfRangeException(nameof(effect), effect, null);
            }
        }

        private static string WeatherKey(WeatherPreset preset)
        {
            switch (preset)
            {
                case WeatherPreset.Clear: return "weather.clear";
                case WeatherPreset.Overcast: return "weather.overcast";
                case WeatherPreset.SpringClouds: return "weather.spring_clouds";
                case WeatherPreset.AutumnClouds: return "weather.autumn_clouds";
                case WeatherPreset.Fog: return "weather.fog";
                case WeatherPreset.HeavyRain: return "weather.heavy_rain";
                case WeatherPreset.SkollThunderstorm: return "weather.skoll_thunderstorm";
                case WeatherPreset.Blizzard: return "weather.blizzard";
                default: throw new ArgumentOutOfRangeException(nameof(preset), preset, null);
            }
        }

        private static string ShapeKey(StoreShape shape)
        {
            if (shape == StoreShape.Title) return "shape.title";
            if (shape == StoreShape.Header) return "shape.header";
            if (shape == StoreShape.Thumbnail) return "shape.thumbnail";
            // Every entry of StoreShape.All needs a key here, or Refresh throws.
            throw new ArgumentOutOfRangeException(nameof(shape), shape.Name, null);
        }

        /// <summary>
        /// Draws the interface for this frame and reports what the player asked for; the
        /// module carries it out. The Hide Interface button lets the panel step aside.
        /// </summary>
        public PanelAction Draw(PhotoModeSession session)
        {
            EnsureStyles();

            float scale = Screen.height / DesignHeight;
            // IMGUI works in points: the panel is laid out for a height of 1080, so scaling the
            // whole matrix by screenHeight / 1080 keeps it proportional. On a 2560x1440 screen the
            // scale is 1.333 and the usable width is 1920 points.
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            float width = Screen.width / scale;
            var action = DrawTopBar(width, session);
            DrawColumn(session, ref action);
            DrawHints(width);
            DrawStatus(width);
            return action;
        }

        /// <summary>
        /// Repaints the result at the panel's top right when the panel itself is stepped aside
        /// and <see cref="Draw"/> does not run.
        /// </summary>
        public void DrawStatusOnly()
        {
            EnsureStyles();
            float scale = Screen.height / DesignHeight;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            // Uses the same scale as Draw, so the status stays in place while the panel is hidden.
            DrawStatus(Screen.width / scale);
        }

        private PanelAction DrawTopBar(float width, PhotoModeSession session)
        {
            GUI.DrawTexture(new Rect(0f, 0f, width, TopBarBottom), _background);

            // The panel's tabs switch whole columns; just one column shows at a time.
            float x = Margin;
            for (int i = 0; i < _tabs.Length; i++)
            {
                if (GUI.Button(new Rect(x, Margin, TabWidth, BarHeight), _tabs[i],
                    i == _tab ? _selected : _button))
                {
                    _tab = i;
                }
                x += TabWidth + ButtonGap;
            }

            PanelAction action = PanelAction.None;
            float right = width - Margin;
            // Placed right to left, each ending 8 points before the previous one. At a width of
            // 1920, Exit covers 1784–1904, Capture 1606–1776, Hide 1388–1598 and Grid 1290–1380.
            right = RightButton(right, 120f, _exit, PanelAction.Exit, ref action);
            right = RightButton(right, 170f, _capture, PanelAction.Capture, ref action);
            right = RightButton(right, 210f, _hide, PanelAction.HidePanel, ref action);
            if (GUI.Button(new Rect(right - 90f, Margin, 90f, BarHeight), _grid,
                session.Guides.Grid ? _selected : _button))
            {
                session.Guides.Grid = !session.Guides.Grid;
            }
            return action;
        }

        private float RightButton(float right, float buttonWidth, GUIContent content,
            PanelAction pressed, ref PanelAction action)
        {
            if (GUI.Button(new Rect(right - buttonWidth, Margin, buttonWidth, BarHeight),
                content, _button))
            {
                action = pressed;
            }
            return right - buttonWidth - ButtonGap;
        }

        private void DrawColumn(PhotoModeSession session, ref PanelAction action)
        {
            float top = TopBarBottom + Margin;
            // Cleared so that a tab drawing no column leaves nothing for Covers to hit.
            _column = Rect.zero;
            if (_tab == PresetsTab)
            {
                DrawPresets(session, top);
            }
            else if (_tab == CameraTab)
            {
                DrawCamera(session, top);
            }
            else if (_tab == SceneTab)
            {
                DrawSceneColumn(session, top, ref action);
            }
            else if (_tab == EffectsTab)
            {
                DrawEffects(session, top);
            }
            else if (_tab == CompositionTab)
            {
                DrawCompositionColumn(session, top);
            }
        }

        /// <summary>
        /// The Scene column: full pause, time of day, fog, season, foliage tint, ground snow,
        /// weather and the hide rows. The pick rows' choices the module carries to the world are
        /// stored here when pressed, so <see cref="Draw"/> can report them.
        /// </summary>
        private void DrawSceneColumn(PhotoModeSession session, float top, ref PanelAction action)
        {
            // Thirteen rows: full pause 0, time 1, fog 2, season 3, foliage tint 4, tint 5, ground
            // snow 6, weather 7, strength 8, hide rows 9–11, HUD 12.
            const float rows = 13f;
            ColumnBackground(top, rows);
            float y = top + Margin / 2f;
            const float labelX = Margin * 2f;

            GUI.Label(new Rect(labelX, y, 160f, RowHeight), _fullPauseLabel, _label);
            // 3 × 64 − 8 = 184 points wide, starting at x 256. This matches the Composition
            // column's buttons, so the value buttons line up across tabs.
            float barWidth = Sizes.Length * 64f - 8f;
            float valueX = ColumnWidth - barWidth;
            bool full = session.FullPause;
            if (GUI.Button(new Rect(valueX, y + 2f, barWidth, RowHeight - 4f),
                full ? _on : _off, full ? _selected : _button))
            {
                // Reports the opposite of the current state. FullPause itself is left to the
                // module.
                action = full ? PanelAction.FullPauseOff : PanelAction.FullPauseOn;
            }

            if (Slider(top, 1f, _timeOfDayLabel, _timeOfDay,
                session.TimeOfDay, session.TimeOfDay, 0f, LastTimeOfDay, out float time))
            {
                // Snaps to 5-minute steps: 13.46 h / (1/12) = 161.5, which rounds to 162, giving
                // 13.5 (13:30).
                session.SetTimeOfDay(Mathf.Round(time / TimeStep) * TimeStep);
            }
            if (Slider(top, 2f, _fogLabel, _fog, session.Fog, FogPosition(session.Fog),
                0f, 2f, out float fog))
            {
                session.SetFog(FogAt(fog));
            }

            DrawSeasonRows(session, top, 3, valueX, barWidth, ref action);

            if (Slider(top, 6f, _groundSnowLabel, _groundSnow, session.GroundSnow,
                session.GroundSnow, 0f, 1f, out float snow))
            {
                // Rounded to hundredths, as are weather strength, tint and lens effects.
                session.SetGroundSnow(Mathf.Round(snow * 100f) / 100f);
            }
            DrawWeatherRows(session, top, 7, valueX, barWidth, ref action);

            DrawSubjectRows(session, top, 9, valueX, barWidth);
        }

        /// <summary>
        /// The hide-subject rows — player, villagers, wild creatures — plus the HUD toggle,
        /// each an on/off row.
        /// </summary>
        private void DrawSubjectRows(PhotoModeSession session, float top, int firstRow,
            float valueX, float valueWidth)
        {
            // _hideLabels[i] is indexed by subject, so Subjects.All must not be longer than
            // HideKeys.
            for (int i = 0; i < Subjects.All.Length; i++)
            {
                var subject = Subjects.All[i];
                bool hidden = session.IsHidden(subject);
                if (OnOffRow(top, firstRow + i, _hideLabels[i], valueX, valueWidth, hidden))
                {
                    session.SetHidden(subject, !hidden);
                }
            }
            bool interfaceShown = session.HudShown;
            if (OnOffRow(top, firstRow + Subjects.All.Length, _hudLabel, valueX, valueWidth, interfaceShown))
            {
                session.SetHudShown(!interfaceShown);
            }
        }

        private bool OnOffRow(float top, int row, GUIContent label, float valueX,
            float valueWidth, bool on)
        {
            float y = RowTop(top, row);
            GUI.Label(new Rect(Margin * 2f, y, LabelWidth, RowHeight), label, _label);
            return GUI.Button(new Rect(valueX, y + 2f, valueWidth, RowHeight - 4f),
                on ? _on : _off, on ? _selected : _button);
        }

        /// <summary>
        /// The weather rows: a preset pick — Game Forecast leaving the weather to the game, the
        /// rest cycling through the presets — and its strength. The pick is stored here for the
        /// module to apply.
        /// </summary>
        private void DrawWeatherRows(PhotoModeSession session, float top, int firstRow,
            float valueX, float valueWidth, ref PanelAction action)
        {
            float y = RowTop(top, firstRow);
            GUI.Label(new Rect(Margin * 2f, y, LabelWidth, RowHeight), _weatherLabel, _label);
            var preset = session.Weather;
            // (int)preset indexes _weatherPresets, which follows Enum.GetValues order.
            // WeatherPreset's values must therefore run 0 to n-1 without gaps.
            var face = preset.HasValue ? _weatherPresets[(int)preset.Value] : _gameForecast;
            // Widened 60 points to the left, from x 196, to fit the longer preset names.
            float pickable = valueWidth + 60f;
            if (GUI.Button(new Rect(valueX - 60f, y + 2f, pickable, RowHeight - 4f), face,
                preset.HasValue ? _selected : _button))
            {
                // Cycles Game Forecast → first preset → … → last preset → Game Forecast (null). As
                // with seasons, only ChosenWeather is set here.
                int next = preset.HasValue ? (int)preset.Value + 1 : 0;
                ChosenWeather = next < WeatherPresets.Length
                    ? WeatherPresets[next]
                    : null;
                action = PanelAction.WeatherPreset;
            }

            if (Slider(top, firstRow + 1, _strengthLabel, _strength, session.WeatherStrength,
                session.WeatherStrength, 0f, 1f, out float strength))
            {
                session.SetWeatherStrength(Mathf.Round(strength * 100f) / 100f);
            }
        }

        /// <summary>
        /// Where the fog slider sits for a <see cref="PhotoModeSession.Fog"/> setting: up to 1 the
        /// value itself, beyond it one step on per doubling.
        /// </summary>
        private static float FogPosition(float fog)
        {
            // Below 1 the position is the fog itself. Above 1 it moves a quarter of the second
            // half per doubling: fog 4 gives 1 + 2/4 = 1.5, and fog 16 gives 2.
            return fog <= 1f ? fog : 1f + Mathf.Log(fog, 2f) / FogDoublings;
        }

        /// <summary>
        /// The fog setting of a slider position: 0.05 steps in the game's range, snapping to 1
        /// near the middle, and a doubling per step across the extension, rounded to 0.1 and
        /// capped at 16.
        /// </summary>
        private static float FogAt(float position)
        {
            // Positions 0.95 to 1.05 snap to exactly 1, the game's own fog, so FogText's exact
            // comparison with 1 can match.
            if (Mathf.Abs(position - 1f) < 0.05f)
            {
                return 1f;
            }
            if (position < 1f)
            {
                return Mathf.Round(position * 20f) / 20f;
            }
            // Past the middle each step doubles the fog, rounded to 0.1 and capped at 16. Position
            // 1.5 gives 2^(0.5*4) = 4.0, position 1.06 gives 2^0.24 ≈ 1.18, which rounds to 1.2,
            // and position 2 gives 16.
            return Mathf.Min(MaxFog, Mathf.Round(Mathf.Pow(2f, (position - 1f) * FogDoublings) * 10f) / 10f);
        }

        /// <summary>
        /// The season rows: a pick of the season to drive the world to, or the game's own, and
        /// the foliage tint. Choices are stored here as they're pressed so <see cref="Draw"/> can
        /// report them.
        /// </summary>
        private void DrawSeasonRows(PhotoModeSession session, float top, int firstRow,
            float valueX, float valueWidth, ref PanelAction action)
        {
            float y = RowTop(top, firstRow);
            GUI.Label(new Rect(Margin * 2f, y, LabelWidth, RowHeight), _seasonLabel, _label);
            var season = session.SeasonPreset;
            var button = new Rect(valueX, y + 2f, valueWidth, RowHeight - 4f);
            // (int)season indexes _seasons, which follows SeasonKeys. Season's values must run 0–3
            // as Winter, Spring, Summer, Autumn.
            var face = season.HasValue ? _seasons[(int)season.Value] : _off;
            if (GUI.Button(button, face, season.HasValue ? _selected : _button))
            {
                // Cycles off → Winter → Spring → Summer → Autumn → off, with null meaning the
                // game's own season. Only ChosenSeason is set here, and the session's season
                // changes when the module applies it.
                ChosenSeason = season == Season.Autumn
                    ? null
                    : (season.HasValue ? season.Value + 1 : Season.Winter);
                action = PanelAction.SeasonPreset;
            }

            y = RowTop(top, firstRow + 1);
            GUI.Label(new Rect(Margin * 2f, y, LabelWidth, RowHeight), _foliageTintLabel, _label);
            float? tint = session.FoliageTint;
            if (GUI.Button(new Rect(valueX, y + 2f, valueWidth, RowHeight - 4f),
                tint.HasValue ? _on : _off, tint.HasValue ? _selected : _button))
            {
                // Turning the tint on restores the last value picked on the strip, which starts at
                // 0; turning it off keeps that value in _tint.
                session.SetFoliageTint(tint.HasValue ? null : _tint);
            }

            // The strip picks the tint the session applies while its foliage tint is on.
            float shown = tint ?? _tint;
            if (Slider(top, firstRow + 2, _tintLabel, _tintText, shown, shown, 0f, 1f,
                out float pick))
            {
                // Dragging the strip also turns the foliage tint on if it was off.
                _tint = Mathf.Round(pick * 100f) / 100f;
                session.SetFoliageTint(_tint);
            }
        }

        /// <summary>The Fog row's value: off, the game's own, or a multiple of it.</summary>
        private static string FogText(float fog)
        {
            if (fog == 0f)
            {
                return ModStrings.Get("value.off");
            }
            return fog == 1f
                ? ModStrings.Get("value.game")
                : string.Format(CultureInfo.InvariantCulture, "{0:0.##}x", fog);
        }

        /// <summary>
        /// The Composition column: the screenshot's capture size, the grid, level line and crop
        /// guides, and the camera roll.
        /// </summary>
        private void DrawCompositionColumn(PhotoModeSession session, float top)
        {
            ColumnBackground(top, 5f);
            const float labelX = Margin * 2f;

            float y = top + Margin / 2f;
            GUI.Label(new Rect(labelX, y, 160f, RowHeight), _captureSizeLabel, _label);
            float cell = 56f;
            // 440 − 3 × 64 + 8 = 256. The size cells sit at 256, 320 and 384 and end at the
            // column's right edge, 440.
            float x = ColumnWidth - Sizes.Length * (cell + ButtonGap) + ButtonGap;
            for (int i = 0; i < Sizes.Length; i++)
            {
                var style = session.CaptureSize == Sizes[i] ? _selected : _button;
                if (GUI.Button(new Rect(x + i * (cell + ButtonGap), y + 2f, cell, RowHeight - 4f),
                    _sizes[i], style))
                {
                    session.CaptureSize = Sizes[i];
                }
            }
            var guides = session.Guides;
            float guideWidth = Sizes.Length * (cell + ButtonGap) - ButtonGap;
            y += RowHeight;
            GUI.Label(new Rect(labelX, y, 160f, RowHeight), _gridLabel, _label);
            if (GUI.Button(new Rect(x, y + 2f, guideWidth, RowHeight - 4f),
                guides.Grid ? _on : _off, guides.Grid ? _selected : _button))
            {
                guides.Grid = !guides.Grid;
            }

            y += RowHeight;
            GUI.Label(new Rect(labelX, y, 160f, RowHeight), _levelLabel, _label);
            if (GUI.Button(new Rect(x, y + 2f, guideWidth, RowHeight - 4f),
                guides.Level ? _on : _off, guides.Level ? _selected : _button))
            {
                guides.Level = !guides.Level;
            }

            y += RowHeight;
            GUI.Label(new Rect(labelX, y, 160f, RowHeight), _frameLabel, _label);
            // Widened 60 points to the left, from 196 to 440, to fit a shape's label and
            // dimensions.
            if (GUI.Button(new Rect(x - 60f, y + 2f, guideWidth + 60f, RowHeight - 4f),
                FrameContent(guides.Frame), guides.Frame != null ? _selected : _button))
            {
                guides.Frame = NextFrame(guides.Frame);
            }

            if (Slider(top, 4f, _rollLabel, _roll, session.Roll, session.Roll,
                -180f, 180f, out float roll))
            {
                // Half-degree steps.
                session.SetRoll(Mathf.Round(roll * 2f) / 2f);
            }
        }

        /// <summary>
        /// A horizontal slider at <paramref name="position"/> between <paramref name="min"/> and
        /// <paramref name="max"/>; logarithmic parameters pass their logarithm as the position, so
        /// each gets a constant speed over its whole range.
        /// </summary>
        private float HorizontalSlider(Rect position, float value, float min, float max)
        {
            return GUI.HorizontalSlider(position, value, min, max, _slider, _thumb);
        }

        /// <summary>
        /// The Crop presets row's button face: off, or the chosen shape's label and pixel
        /// dimensions.
        /// </summary>
        private GUIContent FrameContent(StoreShape shape)
        {
            // Array.IndexOf gives −1 for a shape outside StoreShape.All, so a non-null shape must
            // come from that list.
            return shape == null ? _off : _shapes[Array.IndexOf(StoreShape.All, shape)];
        }

        /// <summary>Off, then each shape in turn and back to Off.</summary>
        private static StoreShape NextFrame(StoreShape shape)
        {
            // An unknown shape gives −1 + 1 = 0 and restarts at the first shape.
            int next = shape == null ? 0 : Array.IndexOf(StoreShape.All, shape) + 1;
            return next >= StoreShape.All.Length ? null : StoreShape.All[next];
        }

        /// <summary>
        /// Draws the column's backdrop and remembers it as the panel's clickable area.
        /// </summary>
        private void ColumnBackground(float top, float rows)
        {
            // Height is rows × 34 + 16, and Covers treats this rect as the panel.
            _column = new Rect(Margin, top, ColumnWidth, rows * RowHeight + Margin);
            GUI.DrawTexture(_column, _background);
        }

        private static float RowTop(float top, float row)
        {
            // With top = 68 + 16 = 84, row 0 starts at 92 and row 1 at 126. Fractional rows are
            // allowed.
            return top + Margin / 2f + row * RowHeight;
        }

        /// <summary>
        /// The Presets column: a preset among <see cref="Presets"/> — Landscape, Portrait
        /// or Macro — fills the lens; the last row returns to the game's own lens.
        /// </summary>
        private void DrawPresets(PhotoModeSession session, float top)
        {
            const float rows = 4f;
            ColumnBackground(top, rows);
            const float labelX = Margin * 2f;
            const float valueX = labelX + LabelWidth;
            const float buttonWidth = 258f;
            for (int i = 0; i < Presets.Length; i++)
            {
                float y = RowTop(top, i);
                GUI.Label(new Rect(labelX, y, LabelWidth, RowHeight), _presetNames[i], _label);
                if (GUI.Button(new Rect(valueX, y + 2f, buttonWidth, RowHeight - 4f),
                    _presetLenses[i], _button))
                {
                    session.ApplyLensPreset(Presets[i]);
                }
            }

            // The game-lens row follows the presets, at row 3 of 4.
            float gameY = RowTop(top, Presets.Length);
            GUI.Label(new Rect(labelX, gameY, LabelWidth, RowHeight), _gameLensName, _label);
            if (GUI.Button(new Rect(valueX, gameY + 2f, buttonWidth, RowHeight - 4f),
                _gameLens.For(session.GameFocalLength), _button))
            {
                session.ApplyGameLens();
            }
        }

        private void DrawCamera(PhotoModeSession session, float top)
        {
            // Four lens rows, the rule at 4.25 and tilt-shift at 4.5, so 4.5 + 1 = 5.5 rows.
            const float rows = 5.5f;
            ColumnBackground(top, rows);
            // The lens sliders are logarithmic, so a drag's speed is proportional rather than
            // constant.
            var lens = session.Lens;
            if (LogSlider(top, 0f, _focalLengthLabel, _focalLength, lens.FocalLength,
                PhotoLens.MinFocalLength, PhotoLens.MaxFocalLength, out float focalLength))
            {
                session.SetFocalLength(Mathf.Round(focalLength));
            }
            // With tilt-shift blur above zero the aperture can't be dragged.
            if (session.TiltShiftBlur > 0f)
            {
                // Logs are passed so the disabled thumb sits where LogSlider would place it.
                LockedRow(top, 1f, _apertureLabel,
                    Mathf.Log(lens.Aperture), Mathf.Log(PhotoLens.MinAperture), Mathf.Log(PhotoLens.MaxAperture),
                    _setByTiltShift);
            }
            else if (LogSlider(top, 1f, _apertureLabel,
                session.DepthOfField ? _aperture : _apertureOff, lens.Aperture,
                PhotoLens.MinAperture, PhotoLens.MaxAperture, out float aperture))
            {
                session.SetAperture(Mathf.Round(aperture * 10f) / 10f);
            }
            if (LogSlider(top, 2f, _focusDistanceLabel, _focusDistance, lens.FocusDistance,
                PhotoLens.MinFocusDistance, PhotoLens.MaxFocusDistance, out float focusDistance))
            {
                session.SetFocusDistance(RoundFocusDistance(focusDistance));
            }
            if (Slider(top, 3f, _exposureLabel, _exposure, session.Exposure,
                session.Exposure, -5f, 5f, out float exposure))
            {
                // Steps of a third of a stop: 1.4 × 3 = 4.2, which rounds to 4, giving 1.333 and
                // shown as "+1.3 EV".
                session.SetExposure(Mathf.Round(exposure * 3f) / 3f);
            }

            // A thin rule from x 32 to 440 between the lens rows and the tilt-shift row.
            GUI.DrawTexture(new Rect(Margin * 2f, RowTop(top, 4.25f) - 1f, ColumnWidth - Margin * 2f, 2f), _rule);

            // The session keeps the blur as a fraction and the slider works in percent, so 0–20 %
            // means 0–0.2.
            float blur = session.TiltShiftBlur * 100f;
            if (Slider(top, 4.5f, _tiltShiftBlurLabel, _tiltShiftBlur, blur, blur,
                0f, 20f, out float blurPercent))
            {
                session.SetTiltShiftBlur(Mathf.Round(blurPercent) / 100f);
            }
        }

        /// <summary>
        /// An aperture row locked by tilt-shift blur: a disabled slider, with the reason shown
        /// in place of the value.
        /// </summary>
        private void LockedRow(float top, float row, GUIContent label,
            float position, float min, float max, GUIContent value)
        {
            float y = RowTop(top, row);
            const float labelX = Margin * 2f;
            GUI.Label(new Rect(labelX, y, LabelWidth, RowHeight), label, _label);
            const float trackX = labelX + LabelWidth;
            // 440 − 150 − 32 − 120 − 8 = 130 points of track from x 182, with the value label from
            // x 320 to 440. This matches Slider so the locked row lines up.
            const float trackWidth = ColumnWidth - LabelWidth - Margin * 2f - ValueWidth - Margin / 2f;
            GUI.enabled = false;
            HorizontalSlider(new Rect(trackX, y + RowHeight / 2f - 12f / 2f,
                trackWidth, 12f), position, min, max);
            GUI.enabled = true;
            GUI.Label(new Rect(trackX + trackWidth + Margin / 2f, y,
                ValueWidth, RowHeight), value, _value);
        }

        private void DrawEffects(PhotoModeSession session, float top)
        {
            // One row per lens effect.
            ColumnBackground(top, LensEffects.All.Length);
            for (int i = 0; i < LensEffects.All.Length; i++)
            {
                var effect = LensEffects.All[i];
                float value = session.EffectValue(effect);
                if (Slider(top, i, _effectLabels[i], _effectValues[i], value, value,
                    LensEffects.Min(effect), LensEffects.Max(effect), out float moved))
                {
                    // Stays within the effect's own Min to Max range, as set by the slider.
                    session.SetEffect(effect, Mathf.Round(moved * 100f) / 100f);
                }
            }
        }

        /// <summary>
        /// A slider row whose track moves logarithmically: <paramref name="text"/> formats
        /// <paramref name="value"/> (the real one) and the thumb sits where the value sits on the
        /// log axis, so a constant-speed drag is proportional over the whole <paramref name="min"/>
        /// to <paramref name="max"/> range.
        /// </summary>
        private bool LogSlider(float top, float row, GUIContent label, ValueText text,
            float value, float min, float max, out float moved)
        {
            // Log needs value, min and max above zero; the thumb then sits on a log axis, so equal
            // drags change the value by equal ratios.
            bool dragged = Slider(top, row, label, text, value,
                Mathf.Log(value), Mathf.Log(min), Mathf.Log(max), out float position);
            // Exp undoes LogSlider's Log. The caller should use moved only when the method returns
            // true, since an undragged round trip may differ in the last bits.
            moved = Mathf.Exp(position);
            return dragged;
        }

        private bool Slider(float top, float row, GUIContent label, ValueText text, float value,
            float position, float min, float max, out float moved)
        {
            float y = RowTop(top, row);
            const float labelX = Margin * 2f;
            GUI.Label(new Rect(labelX, y, LabelWidth, RowHeight), label, _label);
            const float trackX = labelX + LabelWidth;
            const float trackWidth = ColumnWidth - LabelWidth - Margin * 2f - ValueWidth - Margin / 2f;
            // Reset so that only this slider's drag is reported, not an earlier control's change
            // this frame.
            GUI.changed = false;
            moved = HorizontalSlider(new Rect(trackX, y + RowHeight / 2f - 12f / 2f, trackWidth,
                12f), position, min, max);
            bool dragged = GUI.changed;
            GUI.Label(new Rect(trackX + trackWidth + Margin / 2f, y, ValueWidth, RowHeight),
                text.For(value), _value);
            return dragged;
        }

        /// <summary>Focus distance rounds finer the nearer it is: centimeters under 10 m, decimeters
        /// to 100 m, whole meters beyond.</summary>
        private static float RoundFocusDistance(float meters)
        {
            // 3.456 m becomes 3.46, 42.37 m becomes 42.4, and 123.6 m becomes 124.
            if (meters < 10f) return Mathf.Round(meters * 100f) / 100f;
            if (meters < 100f) return Mathf.Round(meters * 10f) / 10f;
            return Mathf.Round(meters);
        }

        /// <summary>
        /// The cached string behind one numeric label: the string and its GUIContent are kept
        /// until the value changes, so an unchanged label allocates nothing per frame.
        /// </summary>
        private sealed class ValueText
        {
            private readonly Func<float, string> _format;
            private readonly GUIContent _content = new GUIContent();
            /// <summary>
            /// NaN never equals a value, so the first For always formats. A NaN value is
            /// reformatted on every call.
            /// </summary>
            private float _shown = float.NaN;
            public ValueText(string format)
            {
                _format = value => string.Format(CultureInfo.InvariantCulture, format, value);
            }
            public ValueText(Func<float, string> format) { _format = format; }
            /// <summary>The label for <paramref name="value"/>, rebuilt only if it shows a new value.</summary>
            public GUIContent For(float value)
            {
                // Exact comparison; any change, however small, rebuilds the text.
                if (value != _shown)
                {
                    _shown = value;
                    _content.text = _format(value);
                }
                return _content;
            }
        }

        /// <summary>
        /// Whether the top bar, the hint bar or the shown column lies under
        /// <paramref name="point"/>.
        /// </summary>
        public bool Covers(Vector2 point)
        {
            // Cursor points are pixels; the panel's rects are GUI points.
            var design = point / (Screen.height / DesignHeight);
            // The cursor point is in pixels with a top-left origin like GUI rects. Dividing by the
            // scale gives points: on a 1440-high screen, pixel y 80 becomes 60, which is at or
            // above 68 and so counts as the top bar. _column is whatever the last Draw laid out.
            return design.y <= TopBarBottom || design.y >= HintBarTop || _column.Contains(design);
        }

        private void DrawHints(float width)
        {
            float y = HintBarTop + Margin / 2f;
            // 16 + 34 + 8 = 58 points tall, from 1022 to 1080.
            GUI.DrawTexture(new Rect(0f, HintBarTop, width, Margin + HintHeight + Margin / 2f), _background);
            GUI.Label(new Rect(Margin, y, width - Margin * 2f, HintHeight), _hints, _hint);
        }

        private void DrawStatus(float width)
        {
            // An empty or null status draws nothing.
            if (string.IsNullOrEmpty(_status.text))
            {
                return;
            }
            // 520 points wide, right-aligned under the top bar at y 76.
            GUI.Label(new Rect(width - 520f - Margin, TopBarBottom + Margin / 2f, 520f, HintHeight),
                _status, _statusStyle);
        }

        private void EnsureStyles()
        {
            // Styles are built on the first draw because GUI.skin can only be read inside OnGUI. A
            // non-null _button marks the whole set as built.
            if (_button != null) return;
            _background = new Texture2D(1, 1);
            _background.SetPixel(0, 0, new Color(0.06f, 0.07f, 0.08f, 0.82f));
            _background.Apply();
            // HideAndDontSave keeps the textures out of the scene, unsaved, and safe from
            // unused-asset unloading while the panel lives.
            _background.hideFlags = HideFlags.HideAndDontSave;
            _rule = new Texture2D(1, 1);
            _rule.SetPixel(0, 0, new Color(1f, 1f, 1f, 0.3f));
            _rule.Apply();
            _rule.hideFlags = HideFlags.HideAndDontSave;
            _button = new GUIStyle(GUI.skin.button) { fontSize = 17 };
            _selected = new GUIStyle(_button) { fontStyle = FontStyle.Bold };
            _selected.normal.textColor = new Color(1f, 0.82f, 0.45f, 1f);
            _selected.hover.textColor = _selected.normal.textColor;
            _label = new GUIStyle(GUI.skin.label) { fontSize = 17, alignment = TextAnchor.MiddleLeft };
            _value = new GUIStyle(_label) { alignment = TextAnchor.MiddleRight };
            _hint = new GUIStyle(GUI.skin.label) { fontSize = 16, alignment = TextAnchor.MiddleCenter };
            // These are the skin's own style objects, not copies, so changing them changes every
            // slider drawn with the skin.
            _slider = GUI.skin.horizontalSlider;
            _thumb = GUI.skin.horizontalSliderThumb;
            _statusStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 17,
                alignment = TextAnchor.MiddleRight,
            };
            _statusStyle.normal.textColor = new Color(1f, 0.82f, 0.45f, 1f);
        }
    }
}
