/*
 * Saves the first uploaded file of a request into the profile images folder when its extension is
 * an allowed image type. It returns the site-relative path of the saved file, or null when nothing
 * was saved.
 */
using System.Web;
using System.IO;



namespace DrateNo.ZENMEZO.ProofOfIdea.Shared
{
    public class HttpImageUpload
    {

        public static string Save(HttpContextBase context)
        {
            HttpFileCollectionBase files = context.Request.Files;
            if (files.Count > 0)
            {
                HttpPostedFileBase file = files[0];
                if (file.ContentLength > 0)
                {
                    if (file.FileName != "")
                    {
                        string ext = Path.GetExtension(file.FileName).ToLower();

                        // Appending a dot stops partial matches: ".png" becomes ".png." and is
                        // found, while ".pn" becomes ".pn." and is not. An empty extension is
                        // rejected first because "." alone would match.
                        if (ext != "" && ".jpeg.jpg.gif.bmp.png.tiff.tif.".IndexOf(ext + ".") >= 0)
                        {
                            // A new GUID name keeps uploads with the same client file name from
                            // overwriting each other.
                            string name = System.Guid.NewGuid().ToString() + ext;

                            string relativePath = "/Content/ProfileImages/";
                            // Save file
                            string physicalpth;
                            physicalpth = physicalpth = context.Server.MapPath(relativePath);

                            if (!Directory.Exists(physicalpth))
                            {
                                Directory.CreateDirectory(physicalpth);
                            }

                            relativePath += name;
                            physicalpth = Path.Combine(physicalpth, name);

                            file.SaveAs(physicalpth);

                            return relativePath;
                        }
                    }
                }
            }
            return null;
        }
    }
}
