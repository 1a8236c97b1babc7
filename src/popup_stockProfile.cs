/*
 * Drives a popup showing a symbol's company profile and an open/high/low/close bar chart.
 * openDialog stores the symbol, opens the popup and requests the profile; once the popup has
 * transitioned in, a wait dialog appears and 5-minute chart data is requested. onChartData parses
 * bar records, updateChart draws them from pooled line and label objects plus one instantiated
 * title, and the wait dialog closes. Pooled objects tracked in inUsePoolObjects go back before
 * each redraw and when the popup closes.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Globalization;

using TelleDex.DataModel.InstrumentData;
using TelleDex.Server;
using TelleDex.Common;
using Mivevik.SpawnSystem;

public class popup_stockProfile : UIDialog
{
    /// <summary>
    /// Chart layout in chartObject's local units. The plot area starts at (originX, originY) and is
    /// chartW wide and chartH tall; notches and labels sit to the right of the axis at x = chartW.
    /// </summary>
    private const int originX = 10;
    private const int originY = 10;
    private const int chartH = 220;
    private const int chartW = 620;
    private const int YAxisOffsetX = -10;
    private const int headLabelOffsetY = 5;
    private const int headLabelOffsetX = 180;
    private const double linePrefabLength = 50;
    private const int maxBarCount = 80;
    private const double minYRange = 0.005;
    private const double yRangeExtraScale = 1.4;
    private const int minBarCount = 50;
    private const float titleFontSize = 24;
    private const int axisNotchLength = 10;
    private const int axisLabelOffset = 14;

    private SpawnPool _linePrefabPool;
    /// <summary>
    /// Pool handles are looked up on first use and then cached.
    /// </summary>
    private SpawnPool linePrefabPool {
        get {
            if (_linePrefabPool == null) {
                _linePrefabPool = SpawnPoolOverlord.singleton.getSpawnPool("ChartLinePrefab");
            }
            return _linePrefabPool;
        }
    }
    
    private SpawnPool _labelPrefabPool;
    private SpawnPool labelPrefabPool {
        get {
            if (_labelPrefabPool == null) {
                _labelPrefabPool = SpawnPoolOverlord.singleton.getSpawnPool("ChartLabelPrefab");
            }
            return _labelPrefabPool;
        }
    }

    /// <summary>
    /// Every pooled line and label currently placed under chartObject, so they can all be returned
    /// at once.
    /// </summary>
    private List<GameObject> inUsePoolObjects = new List<GameObject>();
    
    public UILabel titleLabel;
    public UILabel bodyLabel;
    public UIScrollView scrollView;

    public GameObject okButton;

    public GameObject chartObject;
    public GameObject linePrefab;
    public GameObject labelPrefab;

    public UILabel yearOrDayButtonLabel;
    public UILabel chartLabel;

    public string symbol;
    public string company;
    
    public string title;
    public string profile;
    private List<ChartBarRecord> chartData;
    private double maxVal;
    private double minVal;
    /// <summary>
    /// Interval of the data on screen, "5Minute" or "Day". button_Year asks for the other one.
    /// </summary>
    private string dataInterval;

    private double xGridSize;

    /// <summary>
    /// Set in initDialog. openDialog and transitionInCompleted go through it, so initDialog must
    /// have run first.
    /// </summary>
    public static popup_stockProfile singleton;
    
    public override void initDialog()
    {
        myDialogType = BFWUIManager.uiDialogs.HUDStockProfilePopup;
        singleton = this;
        
        base.initDialog();
    }

    public override void transitionOutCompleted () {
        returnPoolObjects();
        base.transitionOutCompleted();
    }

    public override void transitionInCompleted()
    {
        BFWUIManager.singleton.showWaitDialog("Loading Data...", false);

        singleton.getChartData("5Minute");

        base.transitionInCompleted();
    }
    
    void FixedUpdate()
    {
        bodyLabel.GetComponent<Collider>().enabled = true;
    }

    void OnDestroy()
    {
        singleton = null;
    }
    
    /// <summary>
    /// Static entry point. The profile text is cleared to the bare symbol before the popup opens,
    /// and the profile request goes out after the transition has started.
    /// </summary>
    public static void openDialog(string symbol, AssetClass assetClass, string company)
    {
        singleton.symbol = symbol;
        singleton.company = company;
        singleton.resetText();
        
        singleton.okButton.SetActive(true);

        BFWUIManager.singleton.transitionToDialog(BFWUIManager.uiDialogs.HUDStockProfilePopup, false);
        GameDataSource._serverProxy.GetCompanyProfileData(symbol, assetClass);
    }

    public void resetText()
    {
        title = symbol;
        profile = string.Empty;

        titleLabel.text = title;
        scrollView.ResetPosition();

        bodyLabel.text = profile;
        scrollView.ResetPosition();
    }
    
    /// <summary>
    /// Clears the chart before asking for new bars. Pooled objects go back first, then anything
    /// still under chartObject, such as the instantiated title label, is destroyed.
    /// </summary>
    public void getChartData(string interval)
    {
        returnPoolObjects();
        while (chartObject.transform.childCount > 0) {
            DestroyImmediate(chartObject.transform.GetChild(0).gameObject);
        }
        GameDataSource._serverProxy.GetChartData(symbol, interval);
    }

    private void returnPoolObjects()
    {
        while (inUsePoolObjects.Count > 0) {
            GameObject thisNote = inUsePoolObjects[0];
            inUsePoolObjects.RemoveAt(0);
            SpawnPoolOverlord.singleton.returnObjectToPool(thisNote);
        }
    }

    public void button_ok()
    {
        BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
    }

    public void button_Year()
    {
        BFWUIManager.singleton.showWaitDialog("Updating Data...", false);
        getChartData(dataInterval == "5Minute"? "Day": "5Minute");
    }

    public void onProfileData(string body, string symbol)
    {
        // An empty profile body falls back to the company name.
        profile = body != string.Empty? body: company;
        scrollView.ResetPosition();

        bodyLabel.text = profile;
        scrollView.ResetPosition();
    }

    public void onChartData(JSONObject json, string interval) {
        // On a null or non-list reply the chart is left as it was and the wait dialog is closed.
        List<JSONObject> resultList = json == null? null: json.list;
        if (resultList == null) {
            BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
            return;
        }
        chartData = new List<ChartBarRecord>();
        
        dataInterval = interval;
        yearOrDayButtonLabel.text = dataInterval == "5Minute"? "Long Term": "Day";

        bool firstEntry = true;
        maxVal = 0.0;
        minVal = 0.0;
        // The first row is skipped, and rows with fewer than seven fields are ignored. Fields are
        // read as open, high, low, close, bar open time, bar close time and volume. Numbers are
        // parsed with the invariant culture, so a dot is the decimal separator.
        foreach (JSONObject entry in resultList) {
            if (firstEntry) {
                firstEntry = false;
                continue;
            }

            List<JSONObject> entryList = entry.list;
            if (entryList.Count < 7) continue;
            
            ChartBarRecord thisRecord = new ChartBarRecord();
            thisRecord.Open = Convert.ToDouble(entryList[0].str, CultureInfo.InvariantCulture);
            thisRecord.High = Convert.ToDouble(entryList[1].str, CultureInfo.InvariantCulture);
            thisRecord.Low = Convert.ToDouble(entryList[2].str, CultureInfo.InvariantCulture);
            thisRecord.Close = Convert.ToDouble(entryList[3].str, CultureInfo.InvariantCulture);
            thisRecord.Volume = Convert.ToDouble(entryList[6].str, CultureInfo.InvariantCulture);
            thisRecord.BarOpenTime = entryList[4].str;
            thisRecord.BarCloseTime = entryList[5].str;
            
            if (thisRecord.High > maxVal)
                maxVal = thisRecord.High;
            
            // A minVal of 0.0 means nothing has been recorded yet, so the first bar's low always
            // sets it.
            if (minVal == 0.0 || minVal > thisRecord.Low)
                minVal = thisRecord.Low;
            
            chartData.Add(thisRecord);
        }
        
        updateChart ();
    }

    /// <summary>
    /// Maps prices onto the chart. The y range is the data range, at least minYRange, widened 1.4
    /// times and centred on the data. For lows of 100 and highs of 110, the range is 10, yrange is
    /// 14, lowbound is 98 and the scale is 220 / 14 ≈ 15.7 units per price unit, so 100 plots at
    /// about 41.4.
    /// </summary>
    private void updateChart() {
        returnPoolObjects();
        while (chartObject.transform.childCount > 0) {
            DestroyImmediate(chartObject.transform.GetChild(0).gameObject);
        }
        
        double range = maxVal - minVal;

        double yrange = (range < minYRange? minYRange: range) * yRangeExtraScale;
        double lowbound = minVal - (yrange - range) / 2.0;
        double scalefactor = chartH / yrange;
        
        // Over 80 bars, the earliest are skipped so the last 80 show. Under 50 bars, the width is
        // still split 50 ways, so the bars fill only the left part of the chart.
        int skipcount = 0;
        int usingCount = chartData.Count;
        if (usingCount > maxBarCount) {
            skipcount = usingCount - maxBarCount;
            usingCount = maxBarCount;
        }
        
        if (usingCount < minBarCount) usingCount = minBarCount;
        
        // chartW / usingCount is integer division: 620 / 80 gives 7 and 620 / 50 gives 12. Each
        // bar slot is then split into thirds of xGridSize.
        double xsize = chartW / usingCount;
        xGridSize = xsize / 3.0;

        int barCount = 0;
        foreach (ChartBarRecord thisBar in chartData) {
            if (barCount++ < skipcount) continue;
            
            // barCount is already incremented here, so the first drawn bar sits one slot in, at
            // xsize + originX. Each bar is a low-to-high vertical line two thirds into its slot. A
            // one-third-wide open tick sits to its left and a close tick to its right.
            double xpos = (barCount - skipcount) * xsize + originX;
            double yden = ((thisBar.High + thisBar.Low) / 2.0 - lowbound) * scalefactor + originY;
            double ysize = (thisBar.High - thisBar.Low) * scalefactor;
            
            double otarget = originY + (thisBar.Open - lowbound) * scalefactor;
            double ctarget = originY + (thisBar.Close - lowbound) * scalefactor;
            
            placeVBar(xpos + xGridSize * 2.0, yden, ysize);
            placeHBar(xpos + xGridSize * 1.5, otarget, xGridSize);
            placeHBar(xpos + xGridSize * 2.5, ctarget, xGridSize);
        }
        
        double xaxis = chartW; //static axis lineX

        // A centre y of 120 is originY plus half of chartH, so the axis line spans the whole plot
        // height.
        placeVBar(xaxis, 120, chartH);

        // Five notches are placed 55 units apart from originY to originY + chartH. Each label
        // rises by a quarter of yrange from lowbound, so the top label reads lowbound + yrange.
        double ystep = chartH / 4.0;
        double measurestep = yrange / 4;
        double ypos = originY;
        for (int inc = 0; inc < 5; inc++) {
            placeMeasure(xaxis, ypos, lowbound);
            ypos += ystep;
            lowbound += measurestep;
        }

        // The title label is instantiated rather than pooled, so the destroy loop removes it on
        // the next redraw.
        GameObject tmpLabel = PlaceObject( headLabelOffsetX, chartH + originY + headLabelOffsetY, labelPrefab, Vector3.one);

        UILabel headLabel = tmpLabel.transform.GetChild(0).GetComponent<UILabel>();
        headLabel.text = dataInterval == "5Minute"? "5 Minute Intra Day Chart": "Daily Change Chart";
        headLabel.bitmapFont.defaultSize = (int)titleFontSize;

        if (BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.commonWaitPopup))
            BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);

    }

    /// <summary>
    /// Draws a line centred at the given point and stretched along y to the given height. With the
    /// 50-unit prefab, a height of 220 gives a y scale of 4.4. The object is recorded in
    /// inUsePoolObjects.
    /// </summary>
    private GameObject placeVBar(double centerX, double centerY, double height) {
        Vector3 barscale = Vector3.one;
        barscale.y = (float)(height / linePrefabLength);
        GameObject tmpObj = linePrefabPool.getObjFromPool();
        inUsePoolObjects.Add(tmpObj);
        tmpObj.transform.parent = chartObject.transform;
        
        // The pooled object itself is what ends up on screen.
        tmpObj.transform.localScale = barscale;
        tmpObj.transform.localPosition = new Vector3((float)centerX, (float)centerY, 0.0f);
        
        return tmpObj;
    }

    private GameObject placeHBar(double centerX, double centerY, double width) {
        GameObject thisLine = placeVBar(centerX, centerY, width);
        thisLine.transform.Rotate(0.0f, 0.0f, 90.0f);
        return thisLine;
    }

    /// <summary>
    /// Draws a notch spanning from x to x + axisNotchLength, with its label a further
    /// axisLabelOffset out at the same height.
    /// </summary>
    private void placeMeasure(double x, double y, double measure) {
        placeHBar(x + axisNotchLength / 2.0, y, axisNotchLength);
        
        var labelObject = labelPrefabPool.getObjFromPool();
        labelObject.transform.parent = chartObject.transform;
        inUsePoolObjects.Add(labelObject);
        labelObject.transform.localScale = Vector3.one;
        labelObject.transform.localPosition = new Vector3((float)(x + axisNotchLength + axisLabelOffset), (float)y, 0.0f);
        
        UILabel thisLabel = labelObject.GetComponentInChildren<UILabel>();
        if (thisLabel != null) {
            // The format gives a thousands separator and two to four decimals, so 1234.5 shows as
            // 1,234.50.
            thisLabel.text = measure.ToString("#,#0.00##");
        }
    }
    
    private GameObject PlaceObject( double centerX, double centerY, GameObject prefab, Vector3 scale)
    {
        GameObject obj = Instantiate(prefab);
        obj.transform.parent = chartObject.transform;
        obj.transform.localScale = scale;

        obj.transform.localPosition = new Vector3((float)centerX, (float)centerY, 0.0f);
        
        return obj;
    }

    private class ChartBarRecord {
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public string BarOpenTime;
        public string BarCloseTime;
        public double Volume;
    }
}
