/*
 * Reports how many video files of the current hosting account are stored in an S3 bucket and how
 * much space they take, then opens a file manager on that account's folder. After the access
 * check, the first request pages through the whole bucket listing. It keeps bucket-wide totals
 * plus separate totals for keys that contain the hosting id and end in an extension the file
 * manager allows. With no matching key the user goes to the start page; otherwise BytesToString
 * formats the totals for the labels.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon;

public partial class VideoAdministration : ActivationServerPage
{
    #region Declaration
    static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Read from session at the start of Page_Load; FillLabels takes its language from it, so it
    /// must run after that.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;
    PelteLinMySQL.NET.SJDBProperty dbp;
    #endregion

    #region Method
    /// <summary>
    /// Sets the header and information labels in the user's language; on any failure it shows a
    /// generic localized error label instead of ending the page.
    /// </summary>
    private void FillLabels()
    {
        try
        {
            log.Debug("VideoAdministration.FillLabels");
            lblHeader.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
            lblInformation.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4022);
        }
        catch (Exception ex)
        {
            log.Error("VideoAdministration.FillLabels causes an exception: ", ex);
            lblError.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }
    #endregion

    #region Page_Loas event Handler
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
            bool UserIsValid = true;
            UserIsValid = IsUserValid(lpwebfrontend, "tls");
            log.Info("ProductUpload.aspx");
            // The demo-hosting check runs only when the first check fails, and it dereferences
            // lpwebfrontend, so a missing session entry ends in the catch at the bottom.
            if (UserIsValid || SelvaLix.service.ASConfiguration.IsDemoHostingAndUser(lpwebfrontend.userloggedin.User))
            {
                Master.Theme = 2;
                Session["ShowLPWASSidebar"] = "true";
                if (!IsPostBack)
                {
                    AmazonS3Client s3client = new AmazonS3Client("YOUR_AWS_ACCESS_KEY", "YOUR_AWS_SECRET_KEY", new AmazonS3Config { ServiceURL = System.Configuration.ConfigurationManager.AppSettings["S3ServiceUrl"], ForcePathStyle = true });
                    bool lastPage = false;
                    int TotalObjectCount = 0;
                    long TotalS3Size = 0;
                    long TotalObjSize = 0;
                    int KeyCount = 0;
                    string lastKey = string.Empty;
                    while (!lastPage)
                    {
                        ListObjectsRequest objectlistrequest = new ListObjectsRequest
                        {
                            BucketName = "sample-videostreaming-test",
                            Marker = lastKey
                        };
                        ListObjectsResponse objlistresponse = s3client.ListObjects(objectlistrequest);
                        TotalObjectCount += objlistresponse.S3Objects.Count;
                        TotalS3Size += objlistresponse.S3Objects.Sum(o => o.Size);
                        foreach (S3Object s3object in objlistresponse.S3Objects)
                        {
                            // Contains matches the hosting id anywhere in the key, not only as its
                            // folder prefix.
                            if (s3object.Key.Contains(SelvaLix.service.ASConfiguration.HostingData.HostingId))
                            {
                                foreach (string filtername in ASPxFileManager1.Settings.AllowedFileExtensions)
                                {
                                    if (s3object.Key.EndsWith(filtername))
                                    {
                                        TotalObjSize += s3object.Size;
                                        KeyCount++;
                                        // Stops at the first matching extension, so an object is
                                        // counted once even if several allowed extensions match
                                        // its end.
                                        break;
                                    }
                                }

                            }
                        }
                        lastKey = objlistresponse.NextMarker;
                        // S3 returns NextMarker only when a delimiter is given, and this request
                        // has none, so the last key of the page serves as the next marker.
                        if (string.IsNullOrEmpty(lastKey) && objlistresponse.S3Objects.Count > 0)
                            lastKey = objlistresponse.S3Objects[objlistresponse.S3Objects.Count - 1].Key;
                        // A page holds at most 1000 keys, so a shorter page is taken as the last
                        // one.
                        lastPage = objlistresponse.S3Objects.Count < 1000;
                    }

                    if (KeyCount == 0)
                    {
                        // Redirect ends the response by throwing ThreadAbortException, so nothing
                        // below runs; the catch at the bottom logs that exception as an error.
                        Response.Redirect("Start.aspx?videos=none");
                    }

                    ASPxFileManager1.SettingsUpload.ShowUploadPanel = false;
                    // Roots the file manager at the folder named after the hosting id.
                    ASPxFileManager1.Settings.RootFolder = "~/" + SelvaLix.service.ASConfiguration.HostingData.HostingId;
                    lblObjCount.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4024) + " : " + Convert.ToString(KeyCount);
                    lblObjSize.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4026) + " : " + Int64Extensions.BytesToString(TotalObjSize);
                    lblSongsSize.Text = "Total S3 Main Video Files Folder bucket size and object count : " + Int64Extensions.BytesToString(TotalS3Size) + " :: " + TotalObjectCount.ToString();

                    FillLabels();

                }
                else
                {
                    string strAction = Master.BtnAction;
                    Master.BtnAction = string.Empty;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (Exception ex)
        {
            log.Error("VideoAdministration.Page_Load causes an exception: ", ex);
        }
    }
    #endregion        
}

static class Int64Extensions
{
    /// <summary>
    /// Determine the appropriate file size metric, and return a string representing the bytes compounded by that metric.
    /// </summary>
    public static string BytesToString(this long byteCount)
    {
        if (byteCount == 0)
            return "0B";
        string[] suf = new string[] { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
        // Works on the magnitude and puts the sign back at the end, so -2048 gives -2KB;
        // long.MinValue has no positive counterpart, and Math.Abs throws OverflowException for it.
        long bytes = Math.Abs(byteCount);
        // The floor of the base-1024 logarithm picks the unit. For 1536 it is 1, and 1536 / 1024 =
        // 1.5 gives 1.5KB. Zero is handled above because its logarithm is negative infinity;
        // long.MaxValue gives 6, the last suffix.
        int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
        // Rounding can reach the next unit without switching to it: 1048575 bytes gives 1024KB,
        // not 1MB.
        double num = Math.Round(bytes / Math.Pow(1024, place), 1);
        return string.Format("{0}{1}", Math.Sign(byteCount) * num, suf[place]);
    }
}
