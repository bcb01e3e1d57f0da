/*
 * Runs one acquisition session against the first camera found. It returns 0 on success and 1 when
 * no camera is listed or the library throws a CGalaxyException. Setup goes factory, device,
 * feature control, stream, then acquisition start, and teardown runs the same steps in reverse.
 * The grab loop takes three frames and returns each one to the stream after use. The first frame
 * is converted and handed to __WritePPM, which copies the native pixels into a managed array
 * before writing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using GxIAPINET;

namespace GxIAPINET.Example
{
    /// <summary>
    /// A caller's part from start to end: start the library, list the cameras, open the first,
    /// set a few features, grab frames through DQBuf/QBuf, write one as an RGB image and process
    /// another, then close and stop. Usage: GxIAPINET.Example [output.ppm]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // With no argument the image goes to frame.ppm in the working directory.
            string strImagePath = args.Length > 0 ? args[0] : "frame.ppm";
            // The factory is fetched outside the try so that the catch can still call Uninit on
            // it.
            IGXFactory objFactory = IGXFactory.GetInstance();
            try
            {
                objFactory.Init();

                List<IGXDeviceInfo> listDeviceInfo = new List<IGXDeviceInfo>();
                // The factory fills the list. Every camera is printed before the empty check, so
                // with no camera nothing is printed and the method returns 1.
                objFactory.UpdateAllDeviceList(1000, listDeviceInfo);
                foreach (IGXDeviceInfo objDeviceInfo in listDeviceInfo)
                {
                    Console.WriteLine("Camera: {0} {1}, SN {2}, user ID {3}, IP {4}", objDeviceInfo.GetVendorName(),
                        objDeviceInfo.GetModelName(), objDeviceInfo.GetSN(), objDeviceInfo.GetUserID(), objDeviceInfo.GetIP());
                }
                if (listDeviceInfo.Count == 0)
                {
                    Console.WriteLine("No camera found");
                    return 1;
                }

                // Opens the first listed camera by its serial number in exclusive mode. Every
                // later call goes through this device or the objects it hands out.
                IGXDevice objDevice = objFactory.OpenDeviceBySN(listDeviceInfo[0].GetSN(), GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
                IGXFeatureControl objFeatureControl = objDevice.GetRemoteFeatureControl();
                IFloatFeature objExposureTime = objFeatureControl.GetFloatFeature("ExposureTime");
                Console.WriteLine("ExposureTime: {0} {1}", objExposureTime.GetValue(), objExposureTime.GetUnit());
                // The value is read back after writing, so the line below prints what the camera
                // reports, not what was requested.
                objExposureTime.SetValue(10000.0);
                Console.WriteLine("ExposureTime set to {0}", objExposureTime.GetValue());
                IEnumFeature objPixelFormat = objFeatureControl.GetEnumFeature("PixelFormat");
                Console.WriteLine("PixelFormat: {0} of {1}", objPixelFormat.GetValue(), string.Join(", ", objPixelFormat.GetEnumEntryList()));
                // Selects whichever entry the camera lists first.
                objPixelFormat.SetValue(objPixelFormat.GetEnumEntryList()[0]);
                Console.WriteLine("PixelFormat set to {0}", objPixelFormat.GetValue());

                // Stream 0 is opened and starts grabbing before the AcquisitionStart command runs.
                // Teardown at the end stops acquisition first and then the grab.
                IGXStream objStream = objDevice.OpenStream(0);
                objStream.StartGrab();
                objFeatureControl.GetCommandFeature("AcquisitionStart").Execute();
                // One config is built before the loop and used only for the second frame.
                IImageProcessConfig objConfig = objDevice.CreateImageProcessConfig();
                for (int i = 0; i < 3; i++)
                {
                    // Each frame taken here is handed back by the QBuf at the end of the same
                    // iteration, whatever branch it took.
                    IFrameData objFrame = objStream.DQBuf(1000);
                    Console.WriteLine("Frame {0}: {1}x{2}, {3}", objFrame.GetFrameID(), objFrame.GetWidth(), objFrame.GetHeight(), objFrame.GetPixelFormat());
                    // Frame index 0 is written to disk, index 1 is processed in place, and index 2
                    // is only printed.
                    if (i == 0)
                    {
                        // Asks for bits 0-7 with neighbour Bayer interpolation and no flip. The
                        // returned pointer must cover width × height × 3 bytes, because __WritePPM
                        // copies exactly that many.
                        IntPtr pRGB24 = objFrame.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_0_7, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, false);
                        __WritePPM(strImagePath, pRGB24, (int)objFrame.GetWidth(), (int)objFrame.GetHeight());
                        Console.WriteLine("Wrote {0}", strImagePath);
                    }
                    else if (i == 1)
                    {
                        objFrame.ImageProcess(objConfig);
                        Console.WriteLine("Processed frame {0}", objFrame.GetFrameID());
                    }
                    objStream.QBuf(objFrame);
                }
                // The order is acquisition stop, stop grab, stream close, device close, Uninit,
                // mirroring the setup.
                objFeatureControl.GetCommandFeature("AcquisitionStop").Execute();
                objStream.StopGrab();
                objStream.Close();
                objDevice.Close();
                objFactory.Uninit();
                return 0;
            }
            catch (CGalaxyException ex)
            {
                // Only a CGalaxyException is caught here; any other exception leaves Main without
                // Uninit.
                Console.WriteLine("Error {0}: {1}", ex.GetErrorCode(), ex.Message);
                objFactory.Uninit();
                return 1;
            }
        }

        /// <summary>
        /// Writes a binary PPM from the B, G, R bytes that ConvertToRGB24 gives.
        /// </summary>
        private static void __WritePPM(string strPath, IntPtr pRGB24, int nWidth, int nHeight)
        {
            // Three bytes per pixel, so a 640x480 frame gives 921600 bytes.
            byte[] arrBGR = new byte[nWidth * nHeight * 3];
            Marshal.Copy(pRGB24, arrBGR, 0, arrBGR.Length);
            using (FileStream objFile = File.Create(strPath))
            {
                // For 640x480 the header is "P6\n640 480\n255\n", followed directly by the raw
                // pixel bytes.
                byte[] arrHeader = System.Text.Encoding.ASCII.GetBytes(string.Format("P6\n{0} {1}\n255\n", nWidth, nHeight));
                objFile.Write(arrHeader, 0, arrHeader.Length);
                // Each 3-byte pixel is written in reverse order: the bytes at i+2, i+1, i.
                for (int i = 0; i < arrBGR.Length; i += 3)
                {
                    objFile.WriteByte(arrBGR[i + 2]);
                    objFile.WriteByte(arrBGR[i + 1]);
                    objFile.WriteByte(arrBGR[i]);
                }
            }
        }
    }
}
