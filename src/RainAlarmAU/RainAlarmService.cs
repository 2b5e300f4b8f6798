/*
 * Runs an Android background service that polls one radar image URL, keeps a short history of
 * decoded bitmaps, and posts a notification when enough pixels inside a user-chosen square change
 * between the two newest images. OnStartCommand restores settings through SaveAndLoad and starts
 * one poll thread that calls LoadRainImages, sleeps, and repeats until OnDestroy clears the thread
 * field. A bound client reaches the same instance through the binder and calls SetRectangle and
 * SetRadarName. LoadRainImages and SetRadarName are serialised by a lock on the service object. A
 * poll that gets past its early returns writes the settings and image history back to files, so a
 * restarted service resumes with them.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using System.Threading;
using Android.Media;
using Android.Graphics;
using System.Net;
using Android.Net;
using System.Runtime.CompilerServices;

namespace RainAlarmAU
{
    [Service]
    [IntentFilter(new String[] { "com.obnoria.RainAlarmService" })]
    public class RainAlarmService : Service
    {
        // Side in pixels of the square watched for rain. SetRectangle centres it on a point, and
        // the alarm threshold scales with its area of 75 × 75 = 5625 pixels.
        private const int squareLength = 75;
        // Sizes both history arrays when the instance is built. Slot 0 holds the newest image and
        // higher slots hold older ones.
        public static int noRainImages = 3; // How many rain images to store
        public Bitmap[] rainImage = new Bitmap[noRainImages];
        public DateTime[] rainImageDateTime = new DateTime[noRainImages];
        public int reloadRainInMS = 360000; // every six minutes
        // X2 and Y2 are exclusive bounds in GetPixelDifference, so the defaults cover pixels 0
        // through 74 in the top-left corner.
        public int rectangleX1 = 0, rectangleX2 = squareLength; // rectangle of the part of screen the user has selected
        public int rectangleY1 = 0, rectangleY2 = squareLength;
        // Flat list of pairs: each even index holds a radar name and the following odd index holds
        // its image URL. SetRadarName and radarURLIndex rely on this alternation, so entries must
        // be added as name, URL pairs.
        public string[] radarAutoCompleteOptions = new string[]
        {
            // Options for the radar auto-complete text view, the format is useful for the streamlined copying from the BOM's website
            "ACT - 64 km Canberra Radar", "http://www.bom.gov.au/radar/IDR404.gif",
            "ACT - 128 km Canberra Radar", "http://www.bom.gov.au/radar/IDR403.gif",
            "ACT - 256 km Canberra Radar", "http://www.bom.gov.au/radar/IDR402.gif",
            "ACT - 512 km Canberra Radar", "http://www.bom.gov.au/radar/IDR401.gif",
            "NSW - 128 km Grafton Radar", "http://www.bom.gov.au/radar/IDR283.gif",
            "NSW - 256 km Grafton Radar", "http://www.bom.gov.au/radar/IDR282.gif",
            "NSW - 512 km Grafton Radar", "http://www.bom.gov.au/radar/IDR281.gif",
            "NSW - 128 km Moree Radar", "http://www.bom.gov.au/radar/IDR533.gif",
            "NSW - 256 km Moree Radar", "http://www.bom.gov.au/radar/IDR532.gif",
            "NSW - 512 km Moree Radar", "http://www.bom.gov.au/radar/IDR531.gif",
            "NSW - 64 km Namoi Radar", "http://www.bom.gov.au/radar/IDR694.gif",
            "NSW - 128 km Namoi Radar", "http://www.bom.gov.au/radar/IDR693.gif",
            "NSW - 256 km Namoi Radar", "http://www.bom.gov.au/radar/IDR692.gif",
            "NSW - 512 km Namoi Radar", "http://www.bom.gov.au/radar/IDR691.gif",
            "NSW - 64 km Newcastle Radar", "http://www.bom.gov.au/radar/IDR044.gif",
            "NSW - 128 km Newcastle Radar", "http://www.bom.gov.au/radar/IDR043.gif",
            "NSW - 256 km Newcastle Radar", "http://www.bom.gov.au/radar/IDR042.gif",
            "NSW - 512 km Newcastle Radar", "http://www.bom.gov.au/radar/IDR041.gif",
            "NSW - 64 km Sydney Radar", "http://www.bom.gov.au/radar/IDR714.gif",
            "NSW - 128 km Sydney Radar", "http://www.bom.gov.au/radar/IDR713.gif",
            "NSW - 256 km Sydney Radar", "http://www.bom.gov.au/radar/IDR712.gif",
            "NSW - 512 km Sydney Radar", "http://www.bom.gov.au/radar/IDR711.gif",
            "NSW - 128 km Wagga Wagga Radar", "http://www.bom.gov.au/radar/IDR553.gif",
            "NSW - 256 km Wagga Wagga Radar", "http://www.bom.gov.au/radar/IDR552.gif",
            "NSW - 512 km Wagga Wagga Radar", "http://www.bom.gov.au/radar/IDR551.gif",
            "NSW - 64 km Wollongong Radar", "http://www.bom.gov.au/radar/IDR034.gif",
            "NSW - 128 km Wollongong Radar", "http://www.bom.gov.au/radar/IDR033.gif",
            "NSW - 256 km Wollongong Radar", "http://www.bom.gov.au/radar/IDR032.gif",
            "NSW - 512 km Wollongong Radar", "http://www.bom.gov.au/radar/IDR031.gif",
            "NT - 128 km Alice Springs Radar", "http://www.bom.gov.au/radar/IDR253.gif",
            "NT - 256 km Alice Springs Radar", "http://www.bom.gov.au/radar/IDR252.gif",
            "NT - 512 km Alice Springs Radar", "http://www.bom.gov.au/radar/IDR251.gif",
            "NT - 64 km Darwin Radar", "http://www.bom.gov.au/radar/IDR634.gif",
            "NT - 128 km Darwin Radar", "http://www.bom.gov.au/radar/IDR633.gif",
            "NT - 256 km Darwin Radar", "http://www.bom.gov.au/radar/IDR632.gif",
            "NT - 512 km Darwin Radar", "http://www.bom.gov.au/radar/IDR631.gif",
            "NT - 128 km Gove Radar", "http://www.bom.gov.au/radar/IDR093.gif",
            "NT - 256 km Gove Radar", "http://www.bom.gov.au/radar/IDR092.gif",
            "NT - 512 km Gove Radar", "http://www.bom.gov.au/radar/IDR091.gif",
            "NT - 128 km Katherine Radar", "http://www.bom.gov.au/radar/IDR423.gif",
            "NT - 256 km Katherine Radar", "http://www.bom.gov.au/radar/IDR422.gif",
            "NT - 512 km Katherine Radar", "http://www.bom.gov.au/radar/IDR421.gif",
            "NT - 64 km Warruwi Radar", "http://www.bom.gov.au/radar/IDR774.gif",
            "NT - 128 km Warruwi Radar", "http://www.bom.gov.au/radar/IDR773.gif",
            "NT - 256 km Warruwi Radar", "http://www.bom.gov.au/radar/IDR772.gif",
            "NT - 512 km Warruwi Radar", "http://www.bom.gov.au/radar/IDR771.gif",
            "QLD - 128 km Bowen Radar", "http://www.bom.gov.au/radar/IDR243.gif",
            "QLD - 256 km Bowen Radar", "http://www.bom.gov.au/radar/IDR242.gif",
            "QLD - 512 km Bowen Radar", "http://www.bom.gov.au/radar/IDR241.gif",
            "QLD - 64 km Brisbane / Mt Stapylton Radar", "http://www.bom.gov.au/radar/IDR664.gif",
            "QLD - 128 km Brisbane / Mt Stapylton Radar", "http://www.bom.gov.au/radar/IDR663.gif",
            "QLD - 256 km Brisbane / Mt Stapylton Radar", "http://www.bom.gov.au/radar/IDR662.gif",
            "QLD - 512 km Brisbane / Mt Stapylton Radar", "http://www.bom.gov.au/radar/IDR661.gif",
            "QLD - 128 km Brisbane / Marburg Radar", "http://www.bom.gov.au/radar/IDR503.gif",
            "QLD - 256 km Brisbane / Marburg Radar", "http://www.bom.gov.au/radar/IDR502.gif",
            "QLD - 512 km Brisbane / Marburg Radar", "http://www.bom.gov.au/radar/IDR501.gif",
            "QLD - 64 km Cairns Radar", "http://www.bom.gov.au/radar/IDR194.gif",
            "QLD - 128 km Cairns Radar", "http://www.bom.gov.au/radar/IDR193.gif",
            "QLD - 256 km Cairns Radar", "http://www.bom.gov.au/radar/IDR192.gif",
            "QLD - 512 km Cairns Radar", "http://www.bom.gov.au/radar/IDR191.gif",
            "QLD - 64 km Emerald Radar", "http://www.bom.gov.au/radar/IDR724.gif",
            "QLD - 128 km Emerald Radar", "http://www.bom.gov.au/radar/IDR723.gif",
            "QLD - 256 km Emerald Radar", "http://www.bom.gov.au/radar/IDR722.gif",
            "QLD - 512 km Emerald Radar", "http://www.bom.gov.au/radar/IDR721.gif",
            "QLD - 128 km Gladstone Radar", "http://www.bom.gov.au/radar/IDR233.gif",
            "QLD - 256 km Gladstone Radar", "http://www.bom.gov.au/radar/IDR232.gif",
            "QLD - 512 km Gladstone Radar", "http://www.bom.gov.au/radar/IDR231.gif",
            "QLD - 128 km Gulf of Carpentaria Radar", "http://www.bom.gov.au/radar/IDR363.gif",
            "QLD - 256 km Gulf of Carpentaria Radar", "http://www.bom.gov.au/radar/IDR362.gif",
            "QLD - 512 km Gulf of Carpentaria Radar", "http://www.bom.gov.au/radar/IDR361.gif",
            "QLD - 128 km Gympie Radar", "http://www.bom.gov.au/radar/IDR083.gif",
            "QLD - 256 km Gympie Radar", "http://www.bom.gov.au/radar/IDR082.gif",
            "QLD - 512 km Gympie Radar", "http://www.bom.gov.au/radar/IDR081.gif",
            "QLD - 128 km Longreach Radar", "http://www.bom.gov.au/radar/IDR563.gif",
            "QLD - 256 km Longreach Radar", "http://www.bom.gov.au/radar/IDR562.gif",
            "QLD - 512 km Longreach Radar", "http://www.bom.gov.au/radar/IDR561.gif",
            "QLD - 128 km Mackay Radar", "http://www.bom.gov.au/radar/IDR223.gif",
            "QLD - 256 km Mackay Radar", "http://www.bom.gov.au/radar/IDR222.gif",
            "QLD - 512 km Mackay Radar", "http://www.bom.gov.au/radar/IDR221.gif",
            "QLD - 64 km Mount Isa Radar", "http://www.bom.gov.au/radar/IDR754.gif",
            "QLD - 128 km Mount Isa Radar", "http://www.bom.gov.au/radar/IDR753.gif",
            "QLD - 256 km Mount Isa Radar", "http://www.bom.gov.au/radar/IDR752.gif",
            "QLD - 512 km Mount Isa Radar", "http://www.bom.gov.au/radar/IDR751.gif",
            "QLD - 64 km Townsville Radar", "http://www.bom.gov.au/radar/IDR734.gif",
            "QLD - 128 km Townsville Radar", "http://www.bom.gov.au/radar/IDR733.gif",
            "QLD - 256 km Townsville Radar", "http://www.bom.gov.au/radar/IDR732.gif",
            "QLD - 512 km Townsville Radar", "http://www.bom.gov.au/radar/IDR731.gif",
            "QLD - 128 km Warrego Radar", "http://www.bom.gov.au/radar/IDR673.gif",
            "QLD - 256 km Warrego Radar", "http://www.bom.gov.au/radar/IDR672.gif",
            "QLD - 512 km Warrego Radar", "http://www.bom.gov.au/radar/IDR671.gif",
            "QLD - 64 km Weipa Radar", "http://www.bom.gov.au/radar/IDR784.gif",
            "QLD - 128 km Weipa Radar", "http://www.bom.gov.au/radar/IDR783.gif",
            "QLD - 256 km Weipa Radar", "http://www.bom.gov.au/radar/IDR782.gif",
            "QLD - 512 km Weipa Radar", "http://www.bom.gov.au/radar/IDR781.gif",
            "QLD - 128 km Willis Island Radar", "http://www.bom.gov.au/radar/IDR413.gif",
            "QLD - 256 km Willis Island Radar", "http://www.bom.gov.au/radar/IDR412.gif",
            "QLD - 512 km Willis Island Radar", "http://www.bom.gov.au/radar/IDR411.gif",
            "SA - 64 km Adelaide (Buckland Park) Radar", "http://www.bom.gov.au/radar/IDR644.gif",
            "SA - 128 km Adelaide (Buckland Park) Radar", "http://www.bom.gov.au/radar/IDR643.gif",
            "SA - 256 km Adelaide (Buckland Park) Radar", "http://www.bom.gov.au/radar/IDR642.gif",
            "SA - 512 km Adelaide (Buckland Park) Radar", "http://www.bom.gov.au/radar/IDR641.gif",
            "SA - 128 km Adelaide (Sellicks Hill) Radar", "http://www.bom.gov.au/radar/IDR463.gif",
            "SA - 256 km Adelaide (Sellicks Hill) Radar", "http://www.bom.gov.au/radar/IDR462.gif",
            "SA - 512 km Adelaide (Sellicks Hill) Radar", "http://www.bom.gov.au/radar/IDR461.gif",
            "SA - 128 km Ceduna Radar", "http://www.bom.gov.au/radar/IDR333.gif",
            "SA - 256 km Ceduna Radar", "http://www.bom.gov.au/radar/IDR332.gif",
            "SA - 512 km Ceduna Radar", "http://www.bom.gov.au/radar/IDR331.gif",
            "SA - 128 km Mt Gambier Radar", "http://www.bom.gov.au/radar/IDR143.gif",
            "SA - 256 km Mt Gambier Radar", "http://www.bom.gov.au/radar/IDR142.gif",
            "SA - 512 km Mt Gambier Radar", "http://www.bom.gov.au/radar/IDR141.gif",
            "SA - 128 km Woomera Radar", "http://www.bom.gov.au/radar/IDR273.gif",
            "SA - 256 km Woomera Radar", "http://www.bom.gov.au/radar/IDR272.gif",
            "SA - 512 km Woomera Radar", "http://www.bom.gov.au/radar/IDR271.gif",
            "TAS - 64 km Hobart Radar", "http://www.bom.gov.au/radar/IDR764.gif",
            "TAS - 128 km Hobart Radar", "http://www.bom.gov.au/radar/IDR763.gif",
            "TAS - 256 km Hobart Radar", "http://www.bom.gov.au/radar/IDR762.gif",
            "TAS - 512 km Hobart Radar", "http://www.bom.gov.au/radar/IDR761.gif",
            "TAS - 64 km NW Tasmania Radar", "http://www.bom.gov.au/radar/IDR524.gif",
            "TAS - 128 km NW Tasmania Radar", "http://www.bom.gov.au/radar/IDR523.gif",
            "TAS - 256 km NW Tasmania Radar", "http://www.bom.gov.au/radar/IDR522.gif",
            "TAS - 512 km NW Tasmania Radar", "http://www.bom.gov.au/radar/IDR521.gif",
            "VIC - 128 km Bairnsdale Radar", "http://www.bom.gov.au/radar/IDR683.gif",
            "VIC - 256 km Bairnsdale Radar", "http://www.bom.gov.au/radar/IDR682.gif",
            "VIC - 512 km Bairnsdale Radar", "http://www.bom.gov.au/radar/IDR681.gif",
            "VIC - 64 km Melbourne Radar", "http://www.bom.gov.au/radar/IDR024.gif",
            "VIC - 128 km Melbourne Radar", "http://www.bom.gov.au/radar/IDR023.gif",
            "VIC - 256 km Melbourne Radar", "http://www.bom.gov.au/radar/IDR022.gif",
            "VIC - 512 km Melbourne Radar", "http://www.bom.gov.au/radar/IDR021.gif",
            "VIC - 128 km Mildura Radar", "http://www.bom.gov.au/radar/IDR303.gif",
            "VIC - 256 km Mildura Radar", "http://www.bom.gov.au/radar/IDR302.gif",
            "VIC - 512 km Mildura Radar", "http://www.bom.gov.au/radar/IDR301.gif",
            "VIC - 64 km Yarrawonga Radar", "http://www.bom.gov.au/radar/IDR494.gif",
            "VIC - 128 km Yarrawonga Radar", "http://www.bom.gov.au/radar/IDR493.gif",
            "VIC - 256 km Yarrawonga Radar", "http://www.bom.gov.au/radar/IDR492.gif",
            "VIC - 512 km Yarrawonga Radar", "http://www.bom.gov.au/radar/IDR491.gif",
            "WA - 128 km Albany Radar", "http://www.bom.gov.au/radar/IDR313.gif",
            "WA - 256 km Albany Radar", "http://www.bom.gov.au/radar/IDR312.gif",
            "WA - 512 km Albany Radar", "http://www.bom.gov.au/radar/IDR311.gif",
            "WA - 128 km Broome Radar", "http://www.bom.gov.au/radar/IDR173.gif",
            "WA - 256 km Broome Radar", "http://www.bom.gov.au/radar/IDR172.gif",
            "WA - 512 km Broome Radar", "http://www.bom.gov.au/radar/IDR171.gif",
            "WA - 128 km Carnarvon Radar", "http://www.bom.gov.au/radar/IDR053.gif",
            "WA - 256 km Carnarvon Radar", "http://www.bom.gov.au/radar/IDR052.gif",
            "WA - 512 km Carnarvon Radar", "http://www.bom.gov.au/radar/IDR051.gif",
            "WA - 128 km Dampier Radar", "http://www.bom.gov.au/radar/IDR153.gif",
            "WA - 256 km Dampier Radar", "http://www.bom.gov.au/radar/IDR152.gif",
            "WA - 512 km Dampier Radar", "http://www.bom.gov.au/radar/IDR151.gif",
            "WA - 128 km Esperance Radar", "http://www.bom.gov.au/radar/IDR323.gif",
            "WA - 256 km Esperance Radar", "http://www.bom.gov.au/radar/IDR322.gif",
            "WA - 512 km Esperance Radar", "http://www.bom.gov.au/radar/IDR321.gif",
            "WA - 128 km Geraldton Radar", "http://www.bom.gov.au/radar/IDR063.gif",
            "WA - 256 km Geraldton Radar", "http://www.bom.gov.au/radar/IDR062.gif",
            "WA - 512 km Geraldton Radar", "http://www.bom.gov.au/radar/IDR061.gif",
            "WA - 128 km Giles Radar", "http://www.bom.gov.au/radar/IDR443.gif",
            "WA - 256 km Giles Radar", "http://www.bom.gov.au/radar/IDR442.gif",
            "WA - 512 km Giles Radar", "http://www.bom.gov.au/radar/IDR441.gif",
            "WA - 128 km Halls Creek Radar", "http://www.bom.gov.au/radar/IDR393.gif",
            "WA - 256 km Halls Creek Radar", "http://www.bom.gov.au/radar/IDR392.gif",
            "WA - 512 km Halls Creek Radar", "http://www.bom.gov.au/radar/IDR391.gif",
            "WA - 64 km Kalgoorlie Radar", "http://www.bom.gov.au/radar/IDR484.gif",
            "WA - 128 km Kalgoorlie Radar", "http://www.bom.gov.au/radar/IDR483.gif",
            "WA - 256 km Kalgoorlie Radar", "http://www.bom.gov.au/radar/IDR482.gif",
            "WA - 512 km Kalgoorlie Radar", "http://www.bom.gov.au/radar/IDR481.gif",
            "WA - 128 km Learmonth Radar", "http://www.bom.gov.au/radar/IDR293.gif",
            "WA - 256 km Learmonth Radar", "http://www.bom.gov.au/radar/IDR292.gif",
            "WA - 512 km Learmonth Radar", "http://www.bom.gov.au/radar/IDR291.gif",
            "WA - 64 km Perth Radar", "http://www.bom.gov.au/radar/IDR704.gif",
            "WA - 128 km Perth Radar", "http://www.bom.gov.au/radar/IDR703.gif",
            "WA - 256 km Perth Radar", "http://www.bom.gov.au/radar/IDR702.gif",
            "WA - 512 km Perth Radar", "http://www.bom.gov.au/radar/IDR701.gif",
            "WA - 128 km Pt Hedland Radar", "http://www.bom.gov.au/radar/IDR163.gif",
            "WA - 256 km Pt Hedland Radar", "http://www.bom.gov.au/radar/IDR162.gif",
            "WA - 512 km Pt Hedland Radar", "http://www.bom.gov.au/radar/IDR161.gif",
            "WA - 128 km Wyndham Radar", "http://www.bom.gov.au/radar/IDR073.gif",
            "WA - 256 km Wyndham Radar", "http://www.bom.gov.au/radar/IDR072.gif",
            "WA - 512 km Wyndham Radar", "http://www.bom.gov.au/radar/IDR071.gif",
            "128 km Norfolk Island Radar", "http://www.bom.gov.au/radar/IDR623.gif",
            "256 km Norfolk Island Radar", "http://www.bom.gov.au/radar/IDR622.gif",
            "512 km Norfolk Island Radar", "http://www.bom.gov.au/radar/IDR621.gif"
        };
        // Must point at an odd index, which holds a URL. The value 1 is the URL paired with the
        // first name in the list.
        public int radarURLIndex = 1; // Initalised to what it used to be for a consistent experience
        // When true, LoadRainImages returns without downloading unless Wi-Fi is connected.
        public bool loadOverWIFIOnly = true;
        // Selects the share of the square that must change: 25% when true, 1% when false.
        public bool MajorRainActivity = true; // Whether major or minor rain should trigger alarms

        // Set by OnBind. SetRadarName reads the service back through it, so it is only assigned
        // once a client has bound.
        private LoadRainServiceBinder binder;
        // The current poll thread. The loop inside compares itself against this field, so nulling
        // or replacing the field makes the running loop stop after its sleep.
        private Thread myServiceThread;

        // Each bind creates a fresh binder wrapping this instance, which gives the client direct
        // access to its public fields and methods.
        public override IBinder OnBind(Intent intent)
        {
            // To satisfy the Service contract with a valid Binder.
            binder = new LoadRainServiceBinder(this);
            return binder;
        }

        // Can run many times over the service's life. Settings are reloaded from disk on every
        // call, but only a call made while myServiceThread is null starts a poll thread.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Overwrites the in-memory settings and history with the saved copies before any poll
            // runs.
            LoadSavedValues();
            if (myServiceThread == null)
            {
                // Create a new thread running the main code for the rain alarm
                myServiceThread = new Thread(() =>
                {
                    // Loads, then sleeps the full interval. One cycle is the download and compare
                    // time plus six minutes, and the loop ends once the service is destroyed.
                    while (myServiceThread == Thread.CurrentThread)
                    {
                        LoadRainImages();
                        // reloadRainInMS is read on each cycle, so a change to it takes effect at
                        // the next sleep.
                        Thread.Sleep(reloadRainInMS);
                    }
                });
                // The first poll runs immediately rather than after one interval.
                myServiceThread.Start();
            }

            // Sticky asks the system to recreate the service after it is killed. That reruns this
            // method, which restarts polling.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            myServiceThread = null; // Ends the poll loop when it wakes
            base.OnDestroy();
        }

        // Writes each setting to its own file through SaveAndLoad, keyed by name; images and times
        // use keys rainImage0 to rainImage2 and rainImageDateTime0 to rainImageDateTime2.
        // SaveAndLoad swallows write errors, so they do not reach the caller.
        public void SaveValues()
        {
            // Save set vaalues (rectangle, radar URL and rain iamges) to disk
            // Rectangle coordinates
            SaveAndLoad.SaveText("rectangleX1", rectangleX1.ToString());
            SaveAndLoad.SaveText("rectangleX2", rectangleX2.ToString());
            SaveAndLoad.SaveText("rectangleY1", rectangleY1.ToString());
            SaveAndLoad.SaveText("rectangleY2", rectangleY2.ToString());
            // Radar URL int
            SaveAndLoad.SaveText("radarURLIndex", radarURLIndex.ToString());
            // Load over WIFI only
            SaveAndLoad.SaveText("loadOverWIFIOnly", loadOverWIFIOnly.ToString());
            // Major rain activity
            SaveAndLoad.SaveText("majorRainActivity", MajorRainActivity.ToString());
            // Rain images
            for (int I = 0; I < noRainImages; I++)
            {
                // A null slot deletes the stored file, so a cleared history stays cleared after a
                // restart. Bitmaps are stored as JPEG, so reloaded pixels may differ slightly from
                // the downloaded ones.
                SaveAndLoad.SaveBitmap("rainImage" + I, rainImage[I]);
                // Written in the current culture's default format, which DateTime.Parse in
                // LoadSavedValues reads back under the same culture.
                SaveAndLoad.SaveText("rainImageDateTime" + I, rainImageDateTime[I].ToString());
            }
        }

        // Reads the fields in the same order SaveValues writes them. For a missing or unreadable
        // file, LoadText returns an empty string and the parse throws. The catch then ends
        // loading, so that value and every one after it keep their current values.
        public void LoadSavedValues()
        {
            // Try to load all stored values but don't worry if one doesn't load
            try
            {
                // Rectangle coordinates
                rectangleX1 = int.Parse(SaveAndLoad.LoadText("rectangleX1"));
                rectangleX2 = int.Parse(SaveAndLoad.LoadText("rectangleX2"));
                rectangleY1 = int.Parse(SaveAndLoad.LoadText("rectangleY1"));
                rectangleY2 = int.Parse(SaveAndLoad.LoadText("rectangleY2"));
                // Radar URL int
                radarURLIndex = int.Parse(SaveAndLoad.LoadText("radarURLIndex"));
                // Load over WIFI
                loadOverWIFIOnly = bool.Parse(SaveAndLoad.LoadText("loadOverWIFIOnly"));
                // Major rain
                MajorRainActivity = bool.Parse(SaveAndLoad.LoadText("majorRainActivity"));
                // Rain images
                for (int I = 0; I < noRainImages; I++)
                {
                    // LoadBitmap returns null when the file is absent, so the slot is left empty
                    // rather than throwing.
                    rainImage[I] = SaveAndLoad.LoadBitmap("rainImage" + I);
                    rainImageDateTime[I] = DateTime.Parse(SaveAndLoad.LoadText("rainImageDateTime" + I));
                }
            }
            catch
            {
            }
        }

        // Centres the watched square on a point in image coordinates and slides it back inside the
        // newest image. With width 200, X = 190 gives X1 = 153 and X2 = 228. That exceeds 200, so
        // X2 becomes 200 and X1 becomes 125. X = 10 gives X1 = 0 and X2 = 75. A point beyond the
        // image leaves the square unchanged.
        public void SetRectangle(int X, int Y)
        {
            // Reads the size of rainImage[0], so a newest image must be present.
            if (X > rainImage[0].Width || Y > rainImage[0].Height)
                return;

            // The following pieces of code see if the square is in range and keeps it in range
            rectangleX1 = Math.Max(0, X - (squareLength / 2));
            rectangleY1 = Math.Max(0, Y - (squareLength / 2));
            rectangleX2 = rectangleX1 + squareLength;
            if (rectangleX2 > rainImage[0].Width)
            {
                rectangleX2 = rainImage[0].Width;
                rectangleX1 = rectangleX2 - squareLength;
            }
            rectangleY2 = rectangleY1 + squareLength;
            if (rectangleY2 > rainImage[0].Height)
            {
                rectangleY2 = rainImage[0].Height;
                rectangleY1 = rectangleY2 - squareLength;
            }
        }

        // One poll cycle: fetch, skip if unchanged, shift the history, test the user's square,
        // then persist. The poll thread and the bound activity take turns, one poll at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LoadRainImages()
        {
            // Without a connected Wi-Fi network the poll ends at once, with no download and no
            // save.
            if (loadOverWIFIOnly)
            {
                ConnectivityManager connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
                NetworkInfo activeConnection = connectivityManager.GetNetworkInfo(ConnectivityType.Wifi);
                if (!activeConnection.IsConnected)
                    return;
            }

            try
            {
                // Taken before the download, so the stored time marks when the fetch began.
                DateTime curTime = DateTime.Now;
                // Load the next one here
                Bitmap loadedNextRainImage = LoadLatestImageFromBOM(radarAutoCompleteOptions[radarURLIndex]);
                // A failed download or undecodable data gives null. Returning here also skips
                // SaveValues.
                if (loadedNextRainImage == null)
                    return; // No image to save
                // A repeat of the newest frame is not shifted in, so it cannot be counted as rain
                // against itself.
                if (!ImagesAreDifferent(loadedNextRainImage, rainImage[0]))
                    return; // No new image to save

                // If we have an image that's new, save it
                for (int I = noRainImages - 1; I > 0; I--)
                {
                    // Shifts from the oldest slot downward so nothing is overwritten before it is
                    // copied. With three slots, slot 2 takes slot 1, slot 1 takes slot 0, and the
                    // former slot 2 is dropped.
                    rainImage[I] = rainImage[I - 1];
                    rainImageDateTime[I] = rainImageDateTime[I - 1];
                }
                // The new frame and its fetch time enter slot 0 together, keeping the two arrays
                // aligned.
                rainImage[0] = loadedNextRainImage;
                rainImageDateTime[0] = curTime;

                // Check for rain if the new image and the one before are not null (otherwise rain is turned off)
                if (rainImage[0] != null && rainImage[1] != null)
                {
                    // The interest area is defined by the rectangle defined below
                    double perPixelPercentage = 0.01; // 1% by default
                    // Thresholds are fractions of the square's full area of 5625 pixels. Major
                    // needs more than 1406.25, so at least 1407 changed pixels; minor needs more
                    // than 56.25, so at least 57.
                    if (MajorRainActivity)
                        perPixelPercentage = 0.25; // 25% for major rain
                    // Compares only the two newest frames, inside the user's square. A size change
                    // between frames returns int.MaxValue, which exceeds either threshold.
                    if (GetPixelDifference(rainImage[0], rainImage[1], rectangleX1, rectangleY1, rectangleX2, rectangleY2) > (perPixelPercentage * squareLength * squareLength))
                    {
                        // The message carries the fetch time of the new frame.
                        ShowMessage("Rain detected: " + rainImageDateTime[0].ToString("HH:mm:ss"), true);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Runs after a new frame is stored, including when the rain check threw, but not after
            // the early returns above.
            SaveValues();
        }

        // Exact comparison that decides whether a download is new. Null against non-null counts as
        // different, so the first image into an empty history is stored. The same reference, or
        // both null, counts as equal. Otherwise sizes are checked first, then each pixel in turn.
        public bool ImagesAreDifferent(Bitmap firstImage, Bitmap secondImage)
        {
            // Two images are the same if they're both null or they're the same bitmap
            if ((firstImage == null && secondImage != null) || (firstImage != null && secondImage == null))
                return true;
            if (firstImage == secondImage)
                return false; // Either both null or are the same image
            // Two images are the same if two are the same size and have the same values in all pixels
            if (firstImage.Width != secondImage.Width || firstImage.Height != secondImage.Height)
                return true; // If two images are different sizes return true
            // Scans row by row and returns at the first differing ARGB value, so equal images cost
            // a full scan.
            for (int Y = 0; Y < firstImage.Height; Y++)
            {
                for (int X = 0; X < firstImage.Width; X++)
                {
                    if (firstImage.GetPixel(X, Y) != secondImage.GetPixel(X, Y))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Counts pixels whose colour changed beyond the tolerance, from (X1, Y1) inclusive to (X2,
        // Y2) exclusive. Returns 0 when exactly one image is missing or both are the same object.
        // Returns int.MaxValue when sizes differ, so callers treat that as a total change.
        public int GetPixelDifference(Bitmap firstImage, Bitmap secondImage, int X1, int Y1, int X2, int Y2)
        {
            // No difference is counted if only one image is present
            if ((firstImage == null && secondImage != null) || (firstImage != null && secondImage == null))
                return 0;
            if (firstImage == secondImage)
                return 0; // Either both null or are the same image
            // If two images are different sizes return the maximum difference
            if (firstImage.Width != secondImage.Width || firstImage.Height != secondImage.Height)
                return int.MaxValue;
            // Conform points to correct ranges
            X1 = Math.Min(Math.Max(0, X1), firstImage.Width);
            Y1 = Math.Min(Math.Max(0, Y1), firstImage.Height);
            X2 = Math.Min(Math.Max(0, X2), firstImage.Width);
            Y2 = Math.Min(Math.Max(0, Y2), firstImage.Height);
            // Calculate the pixel difference between the two zones
            int pixelDifference = 0;
            for (int Y = Y1; Y < Y2; Y++)
            {
                for (int X = X1; X < X2; X++)
                {
                    int a = firstImage.GetPixel(X, Y);
                    // GetPixel gives packed ARGB. The shifts pull out red, green and blue, and
                    // alpha is ignored. For example, 0x00FF6432 splits into R 255, G 100, B 50.
                    int first_R = (a >> 16) & 0xff, first_G = (a >> 8) & 0xff, first_B = a & 0xff;
                    int b = secondImage.GetPixel(X, Y);
                    // With first (100, 100, 100) and second (106, 100, 100), red differs by 6,
                    // which is over 5, so the pixel counts. A difference of exactly 5 does not
                    // count.
                    int second_R = (b >> 16) & 0xff, second_G = (b >> 8) & 0xff, second_B = b & 0xff;

                    // Counts a pixel as different if any hue is significantly different (more than 5 units)
                    // This helps eliminate one-off errors with JPEG loaded images
                    if (Math.Abs(first_R - second_R) > 5 || Math.Abs(first_G - second_G) > 5 || Math.Abs(first_B - second_B) > 5)
                        pixelDifference++;
                }
            }
            return pixelDifference;
        }

        // Downloads the whole response into memory and decodes it with BitmapFactory, which yields
        // null for data it cannot decode; an empty response also gives null. Only WebException is
        // caught here, where the user is notified. Other exceptions reach the caller, and the
        // catch in LoadRainImages swallows them.
        public Bitmap LoadLatestImageFromBOM(String url)
        {
            // Fetches the latest image from the BOM's official website
            try
            {
                Bitmap resultBitmap = null;
                using (var webClient = new WebClient())
                {
                    byte[] rawImageResults = webClient.DownloadData(url);
                    if (rawImageResults != null && rawImageResults.Length > 0)
                    {
                        resultBitmap = BitmapFactory.DecodeByteArray(rawImageResults, 0, rawImageResults.Length);
                    }
                }
                return resultBitmap;
            }
            catch (WebException)
            {
                // Passes no lightsOn value, so the default of true applies and this notification
                // also uses the red light.
                ShowMessage("Couldn't load radar image at " + DateTime.Now.ToString("HH:mm:ss"));
                return null;
            }
        }

        // Searches the radar names, the even entries. A match at index n selects n + 1, its URL.
        // If nothing matches, curPosn equals the list length and the selected radar stays.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetRadarName(string text)
        {
            // Sets the URL of the desired radar and then loads the data
            int curPosn = 0;
            // Stops at the first case-insensitive name match. Odd positions hold URLs and are
            // never matched, even if the text equals one.
            foreach (string s in radarAutoCompleteOptions)
            {
                if (curPosn % 2 == 0 && string.Equals(text, s, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                curPosn++;
            }
            int newRadarURLIndex = curPosn + 1; // +1 selects the URL that follows the radar name
            // Choosing the radar that is already selected keeps the history. A different radar
            // discards it, so frames from the old radar are not compared with the new one.
            if (newRadarURLIndex < radarAutoCompleteOptions.Length && newRadarURLIndex != radarURLIndex)
            {
                radarURLIndex = newRadarURLIndex;
                // With every slot cleared, the next poll stores its first frame unconditionally.
                // The rain check then waits until a second, different frame arrives.
                for (int i = 0; i < binder.GetLoadRainService().rainImage.Length; i++) // Clear all rain images
                    rainImage[i] = null;
                // Saving right away deletes the stored image files and records the new index, even
                // if the following load fails.
                SaveValues();
            }
            // Runs even when no radar matched. The lock is re-entrant, so this nested synchronized
            // call does not block on itself.
            LoadRainImages();
        }

        // Posts or replaces the app's single notification, which opens RainAlarmActivity when
        // tapped.
        private void ShowMessage(string Message, bool lightsOn = true)
        {
            Intent intent = new Intent(this, typeof(RainAlarmActivity));
            // SingleTop with ClearTop brings an existing activity instance forward instead of
            // stacking a new one.
            intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            // CancelCurrent discards any earlier pending intent for request code 0 before creating
            // this one.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.CancelCurrent);

            Notification notification = null;
            // The two builders differ only in the red light, which is on for 500 ms and off for
            // 1000 ms.
            if (lightsOn == true)
            {
                notification = new Notification.Builder(this)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .SetContentTitle("Rain Alarm Notification")
                .SetContentText(Message) // displaying of message in notifications bar
                .SetSmallIcon(Resource.Drawable.Icon)
                .SetLights((int)Android.Graphics.Color.Red, 500, 1000)
                .Build();
            }
            else
            {
                notification = new Notification.Builder(this)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .SetContentTitle("Rain Alarm Notification")
                .SetContentText(Message) // displaying of message in notifications bar
                .SetSmallIcon(Resource.Drawable.Icon)
                .Build();
            }
            var notificationManager = GetSystemService(NotificationService) as NotificationManager;
            // Every message uses id 0, so each new notification replaces the previous one instead
            // of adding another.
            notificationManager.Notify(0, notification);
        }

        // Lets a bound client in the same process get this service object directly.
        public class LoadRainServiceBinder : Binder
        {
            RainAlarmService service;

            public LoadRainServiceBinder(RainAlarmService service)
            {
                this.service = service;
            }

            public RainAlarmService GetLoadRainService()
            {
                return service;
            }
        }
    }
}
