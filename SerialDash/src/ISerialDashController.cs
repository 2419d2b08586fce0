/*
 * Contract a dashboard controller offers callers: events for button, encoder and TM1638 changes
 * and for sent data, and properties for gauge values and display settings. Its methods set or read
 * LED colours, text, intensity, matrix points and motor outputs. It extends IDisposable, adding
 * Dispose alongside Close and End. Its button event types are nested in SerialDashController, so
 * the interface cannot compile without that class.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;

#endregion

namespace SerialDash
{
    public interface ISerialDashController : IDisposable
    {
        #region Events

        event SerialDashController.AdditionalButtonsChangedDelegate AdditionalButtonChanged;

        event SerialDashController.AdditionalButtonsChangedDelegate EncoderButtonChanged;

        event SerialDashController.ButtonEventDelegate TM1638_ButtonChanged;

        event DataSentDelegate DataSent;

        #endregion

        #region Properties

        /// <summary>
        /// Nullable, so null can stand apart from a measured value of zero.
        /// </summary>
        int? Boost { get; set; }

        int? Temp { get; set; }

        int? Consumption { get; set; }

        IEnumerable<DeviceDetails> ConnectedDevices { get; }

        string ConnectedModel { get; }

        string Features { get; }

        int GLCDCount { get; }

        LcdData[] GraphLcdData { get; }

        double Linedivisor { get; set; }

        int MatrixIntensity { get; set; }

        int MatrixRotations { get; set; }

        int OLEDCount { get; }

        bool ReadButtons { get; set; }

        int RGBIntensity { get; set; }

        int RgbLedCount { get; }

        int RGBMatrixRotations { get; set; }

        /// <summary>
        /// Rpm, TachCalibrationPoints and TachCylinders have setters only, so callers cannot read
        /// these values back through this interface.
        /// </summary>
        int Rpm { set; }

        List<int> ScreenMap { get; set; }

        int Speedo { get; set; }

        List<TachCalibrationPoint> TachCalibrationPoints { set; }

        double TachCylinders { set; }

        #endregion

        #region Methods

        void Capture();

        void Close();

        void DrawShape(List<ShapeStep> shape, float percent, int xoffset, int yoffset);

        void End();

        int GetBauds();

        int GetIntensity(int screenIndex);

        LedColor GetLedColor(int screenIndex, int ledNumber);

        int GetModuleCount();

        Color GetRGBLedColor(int ledNumber);

        int GetSimpleModuleCount();

        string GetText(int screenIndex);

        int GetTM1638ModuleCount();

        void MatrixClear();

        int MatrixPrint(int x, int y, string text, Dictionary<string, MatrixChar> customFont = null);

        void MatrixSetPoint(int x, int y, bool value);

        void RGBMatrixClear();

        int RGBMatrixPrint(int x, int y, string text, Color color, Dictionary<string, MatrixChar> customFont = null);

        void RGBMatrixSetPoint(int x, int y, Color value);

        /// <summary>
        /// customMessage defaults to null, so Send() can be called with no argument.
        /// </summary>
        void Send(byte[] customMessage = null);

        /// <summary>
        /// Intensity and LED colour each have two overloads: one takes no screenIndex, and the
        /// other applies to the given screen.
        /// </summary>
        void SetIntensity(int intensity);

        void SetIntensity(int screenIndex, int intensity);

        void SetInvertedLedColors(int screenIndex, bool inverted);

        void SetInvertedScreen(int screenIndex, bool inverted);

        void SetLedColor(int screenIndex, int ledNumber, LedColor color);

        void SetLedsColor(LedColor color);

        void SetLedsColor(int screenIndex, LedColor color);

        void SetMotorOutput(int motorIdx, int value);

        void SetRGBLedColor(Color color);

        void SetRGBLedColor(int ledNumber, Color color);

        void ClearText();

        void SetText(int screenIndex, string text);

        #endregion
    }
}
