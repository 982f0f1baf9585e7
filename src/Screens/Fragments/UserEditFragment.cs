/*
 * Edits the signed-in user's profile: OnStart loads the user, then the matching delegate's tags
 * and industries, and UpdateUI binds them into labels, edit fields, switches and the tag and
 * industry views. Tapping the picture checks camera and storage permissions, then opens a chooser
 * offering the gallery or a camera capture into a prepared file. The returned image is decoded,
 * JPEG-encoded to base64 and uploaded, and the refreshed user replaces the shared `user` field.
 * The save menu item validates the fields, copies them back into that same `user` object, maps
 * untouched link prefixes to null, calls UpdateAsync and leaves the screen with a back press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Screens.Views;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Views;
using FFImageLoading.Work;
using Java.IO;
using Conference.Helpers;

namespace Conference.Screens.Fragments
{
    public class UserEditFragment : BaseFragment
    {
        /// <summary>
        /// Request code for the gallery or camera chooser started in HandlePicture;
        /// OnActivityResult ignores results that carry any other code.
        /// </summary>
        private const int TAKE_PICTURE_REQUEST_CODE = 1010;
        private const float alpha = 0.3f;

        private ImageViewAsync pictureImage;
        private TextView txtName;
        private TextView txtCompanyName;
        private TextView txtJobTitle;
        private TextView txtEmail;
        private TextView txtPhone;
        private EditText etJobTitle;
        private EditText etEmail;
        private EditText etPhone;
        private EditText etAboutMe;
        private EditText etLinkedin;
        private EditText etTwitter;
        private EditText etXing;
        private EditText etFacebook;
        private EditText etWebsite;
        private SwitchCompat switchShareLocation;
        private SwitchCompat switchEmailVisible;
        private ProgressDialog progressDialog;
        private DelegateTagView userTags;
        private DelegateIndustryView userIndustriesIam;
        private DelegateIndustryView userIndustriesIamInterested;

        /// <summary>
        /// File Uri that the camera writes into, created in HandlePicture and read by
        /// HandleTakePictureResultAsync when the result is treated as a camera capture; cleared
        /// after a non-OK result.
        /// </summary>
        private Android.Net.Uri photoPathUri;
        private UserService userService;
        private DelegateService delegateService;
        private DelegateTagService delegateTagService;
        private DelegateIndustryService delegateIndustryService;
        /// <summary>
        /// Loaded in OnStart and replaced after a photo upload; UpdateUI and HandleSaveAsync read
        /// and write its members directly, so they depend on that load having produced a user.
        /// </summary>
        private User user;
        /// <summary>
        /// Request code for the combined camera and storage permission request;
        /// OnRequestPermissionsResult acts only on results with this code.
        /// </summary>
        private int permissionsRequestCode = 1;
        private string cameraPermission = Android.Manifest.Permission.Camera;
        private string externalStoragePermission = Android.Manifest.Permission.WriteExternalStorage;

        /// <summary>
        /// HasOptionsMenu is needed for OnCreateOptionsMenu to be called and show the save item.
        /// The services and the single progress dialog are created once per fragment instance and
        /// shared by the photo upload and save paths.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            
            base.OnCreate(savedInstanceState);
            this.HasOptionsMenu = true;
            userService = new UserService(ConnectivityHelper);
            delegateService = new DelegateService(ConnectivityHelper);
            delegateTagService = new DelegateTagService();
            delegateIndustryService = new DelegateIndustryService();

            progressDialog = ProgressDialogHelper.Create(Activity);
        }

        /// <summary>
        /// Only inflates the layout and caches the views; no user data is bound here, because
        /// UpdateUI fills them once OnStart's load finishes.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.UserEditFragment, container, false);

            pictureImage = view.FindViewById<ImageViewAsync>(Resource.Id.pictureImage);
            txtName = view.FindViewById<TextView>(Resource.Id.txtName);
            txtCompanyName = view.FindViewById<TextView>(Resource.Id.txtCompanyName);
            txtJobTitle = view.FindViewById<TextView>(Resource.Id.txtJobTitle);
            txtEmail = view.FindViewById<TextView>(Resource.Id.txtEmail);
            txtPhone = view.FindViewById<TextView>(Resource.Id.txtPhone);
            etJobTitle = view.FindViewById<EditText>(Resource.Id.etJobTitle);
            etEmail = view.FindViewById<EditText>(Resource.Id.etEmail);
            etPhone = view.FindViewById<EditText>(Resource.Id.etPhone);
            etAboutMe = view.FindViewById<EditText>(Resource.Id.etAboutMe);
            etLinkedin = view.FindViewById<EditText>(Resource.Id.etLinkedin);
            etTwitter = view.FindViewById<EditText>(Resource.Id.etTwitter);
            etXing = view.FindViewById<EditText>(Resource.Id.etXing);
            etFacebook = view.FindViewById<EditText>(Resource.Id.etFacebook);
            etWebsite = view.FindViewById<EditText>(Resource.Id.etWebsite);
            switchShareLocation = view.FindViewById<SwitchCompat>(Resource.Id.switchShareLocation);
            switchEmailVisible = view.FindViewById<SwitchCompat>(Resource.Id.switchEmailVisible);
            userTags = view.FindViewById<DelegateTagView>(Resource.Id.userTags);
            userIndustriesIam = view.FindViewById<DelegateIndustryView>(Resource.Id.userIndustriesIam);
            userIndustriesIamInterested = view.FindViewById<DelegateIndustryView>(Resource.Id.userIndustriesIamInterested);

            var imgEdit = view.FindViewById<ImageView>(Resource.Id.imgEdit);
            // The edit badge over the picture is tinted white at runtime from the generic edit
            // icon.
            imgEdit.SetImageDrawable(Resources.GetTintedDrawable(Activity, Resource.Drawable.ic_edit, Android.Resource.Color.White));

            return view;
        }

        /// <summary>
        /// Goes straight to the picker only when both camera and external storage permissions are
        /// already granted; if either is missing, both are requested again.
        /// </summary>
        void pictureImage_Click(object sender, EventArgs e)
        {
            if (ContextCompat.CheckSelfPermission(Activity, cameraPermission) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(Activity, externalStoragePermission) == Permission.Granted)
            {
                HandlePicture();
            }
            else
            {
                // Both permissions are requested together under permissionsRequestCode, which
                // OnRequestPermissionsResult matches on.
                RequestPermissions(new[] { cameraPermission, externalStoragePermission }, permissionsRequestCode);
            }
        }

        /// <summary>
        /// The output file Uri is created before any intent is built, because the camera intent
        /// needs it; if the helper returns null, an error toast is shown and no picker opens.
        /// </summary>
        void HandlePicture()
        {
            photoPathUri = PhotoHelper.GenerateTimeStampPhotoFileUri();
            if (photoPathUri == null)
            {
                ToastHelper.ShowError(Activity, GetString(Resource.String.ProblemCreatingFileText));
                return;
            }
            // The gallery GET_CONTENT intent is the chooser's main intent, and the camera intent
            // is added as an extra initial option, so one chooser offers both sources.
            var galleryIntent = new Intent(Intent.ActionGetContent);
            // Limits the gallery picker to content stored on the device.
            galleryIntent.PutExtra(Intent.ExtraLocalOnly, true);
            galleryIntent.SetType("image/*");
            var cameraIntent = new Intent(MediaStore.ActionImageCapture);
            // With ExtraOutput the camera writes the full image to photoPathUri, which is why the
            // result handler reads the camera case from that path rather than from the returned
            // intent.
            cameraIntent.PutExtra(MediaStore.ExtraOutput, photoPathUri);
            var title = GetString(Resource.String.RequestImageTypeChooserText);
            Intent chooserIntent = Intent.CreateChooser(galleryIntent, title);
            chooserIntent.PutExtra(Intent.ExtraInitialIntents, new[] { cameraIntent });
            StartActivityForResult(chooserIntent, TAKE_PICTURE_REQUEST_CODE);
        }

        /// <summary>
        /// Opens the picker only when at least one result came back and every result is Granted; an
        /// empty result array or any denial ends silently with no message.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == permissionsRequestCode)
            {
                if (grantResults.Length > 0)
                {
                    if (grantResults.All(x => x == Permission.Granted))
                    {
                        HandlePicture();
                    }
                }
            }
        }

        /// <summary>
        /// The async handler is started with Forget so this synchronous override can return at
        /// once; results for other request codes are dropped.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == TAKE_PICTURE_REQUEST_CODE)
            {
               HandleTakePictureResultAsync(resultCode, data).Forget();
            }
        }

        async Task HandleTakePictureResultAsync(int resultCode, Intent resultIntent)
        {
            // Read before any await. It is null when there is no pending camera file, and then the
            // camera branch below cannot build its Uri.
            var photoFile = photoPathUri?.Path;

            // A non-OK result code, such as a cancelled picker, skips all processing and falls
            // through to clearing photoPathUri at the end.
            var fileCreated = resultCode == (int)Result.Ok;
            if (fileCreated)
            {
                // Without a connection the method returns before the progress dialog is shown and
                // leaves photoPathUri set.
                if (!CheckInternetConnection())
                {
                    return;
                }

                progressDialog.Show();

                // A null result intent is treated as a camera capture; otherwise only an intent
                // whose action is ImageCapture counts as camera, and every other intent is handled
                // as a gallery pick.
                var isCamera = resultIntent == null ? true : resultIntent.Action == MediaStore.ActionImageCapture;

                try
                {
                    Android.Net.Uri uri = null;
                    if (!isCamera)
                    {
                        // Gallery results without Data fall back to the first ClipData item, so a
                        // multi-item pick uses only its first image.
                        if (resultIntent.Data == null)
                        {
                            uri = resultIntent.ClipData.GetItemAt(0).Uri;
                        }
                        else
                        {
                            uri = resultIntent.Data;
                        }
                    }
                    else
                    {
                        uri = Android.Net.Uri.FromFile(new File(photoFile));
                    }
                    
                    var base64string = string.Empty;
                    Android.Graphics.Bitmap bitmap = null;
                    try
                    {
                        // When the helper returns null, the early return still runs both finally
                        // blocks, so the progress dialog is hidden.
                        bitmap = PhotoHelper.HandlePictureResultFromUri(Activity, uri, 500);
                        if (bitmap == null)
                        {
                            ToastHelper.ShowError(Activity, "Bitmap is null");
                            return;
                        }
                        using (var srcStream = new System.IO.MemoryStream())
                        {
                            // Encodes the bitmap as JPEG at quality 100 into memory, then
                            // base64-encodes the whole byte array for the upload call.
                            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, srcStream);
                            base64string = Convert.ToBase64String(srcStream.ToArray());
                        }
                    }
                    finally
                    {
                        // Recycle frees the bitmap's native pixel memory as soon as encoding is
                        // done, before the network awaits below.
                        if (bitmap != null)
                        {
                            bitmap.Recycle();
                            bitmap.Dispose();
                        }
                    }
                    
                    // The upload returns the new photo path. The user is then reloaded through
                    // UserActivity, and the reloaded object replaces the shared `user` field that
                    // a later save writes into.
                    var newPhotoPath = await userService.UpdatePhotoAsync(base64string);

                    user = await UserActivity.UpdateUserAsync();
                    // The picture is redrawn from the reloaded user's local path only when the
                    // upload returned a non-blank path; otherwise the current image stays.
                    if (!String.IsNullOrWhiteSpace(newPhotoPath))
                    {
                        // Same circular, 200 dip downsampled rendering as UpdateUI, with fading
                        // turned off and "head" shown only if loading fails.
                        ImageService.Instance
                        .LoadFile(user.PictureLocalPath).FadeAnimation(false)
                        .DownSampleInDip(200, 200)
                        .ErrorPlaceholder("head", ImageSource.CompiledResource).TransformPlaceholders(true).Transform(new CircleTransformation())
                        .Into(pictureImage);
                    }

                }
                catch (System.Exception ex)
                {
                    // Any failure in decoding, uploading or reloading is logged and shown as a
                    // toast, and the finally block always hides the dialog.
                    LogService.Error(this, ex);
                    ToastHelper.ShowError(Activity, ex);
                }
                finally
                {
                    progressDialog.Hide();
                }
                // On the OK path this return keeps photoPathUri set; only the non-OK path clears
                // it.
                return;
            }
            photoPathUri = null;
        }


        /// <summary>
        /// Load chain: user from the local repository, the delegate for its UserID, then tags and
        /// both industry lists for that DelegateID. If there is no user or no delegate, the three
        /// lists stay null and are passed to UpdateUI as null.
        /// </summary>
        public async override void OnStart()
        {
            base.OnStart();

            FragmentActivity?.SetSelected(GetString(Resource.String.UserActivityTitle), MenuType.User);

            try
            {
                user = await userService.UserRepo.GetUserAsync();

                List<DelegateTagViewModel> tags = null;
                List<DelegateIndustryViewModel> industriesIam = null;
                List<DelegateIndustryViewModel> industriesIamInterested = null;
                if (user != null)
                {
                    var del = await delegateService.GetDelegateByUserIDAsync(user.UserID);
                    if (del != null)
                    {
                        tags = await delegateTagService.GetDelegateTagsViewModel(del.DelegateID, false);

                        industriesIam = await delegateIndustryService.GetDelegateIndustriesViewModel(del.DelegateID, DelegateIndustryType.Iam, false);

                        industriesIamInterested = await delegateIndustryService.GetDelegateIndustriesViewModel(del.DelegateID, DelegateIndustryType.IamInterestedIn, false);
                    }

                }

                // The awaits can outlast the view; this check keeps UpdateUI from touching views
                // that were already torn down.
                if (IsViewDestroyed)
                {
                    return;
                }
                UpdateUI(tags, industriesIam, industriesIamInterested);

            }
            catch (Exception ex)
            {
                // Load failures are only logged; the user sees no message, and the fields stay as
                // inflated.
                LogService.Error(this, ex);
            }

        }

        /// <summary>
        /// The click handler is attached in OnResume and removed in OnPause, so each resume leaves
        /// exactly one subscription and taps are ignored while paused.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            pictureImage.Click += pictureImage_Click;
        }

        public override void OnPause()
        {
            base.OnPause();
            pictureImage.Click -= pictureImage_Click;
        }

        /// <summary>
        /// Makes sure the progress dialog is not left showing when the fragment is destroyed;
        /// HideProgressDialog itself does nothing once the view is destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            HideProgressDialog();
        }


        /// <summary>
        /// Requires `user` to be non-null. The null tag or industry lists that OnStart produces are
        /// passed straight to the populate methods.
        /// </summary>
        private void UpdateUI(List<DelegateTagViewModel> tags,
            List<DelegateIndustryViewModel> industriesIam,
            List<DelegateIndustryViewModel> industriesIamInterested)
        {

            // A stored local picture is loaded circular with "head" as the loading placeholder;
            // when there is no path, the "head" resource itself is shown as a circle.
            if (!String.IsNullOrWhiteSpace(user.PictureLocalPath))
            {
                ImageService.Instance
                .LoadFile(user.PictureLocalPath)
                .DownSampleInDip(200, 200)
                .LoadingPlaceholder("head", ImageSource.CompiledResource).TransformPlaceholders(true).Transform(new CircleTransformation())
                .Into(pictureImage);
            }
            else
            {
                ImageService.Instance
                .LoadCompiledResource("head").Transform(new CircleTransformation())
                .Into(pictureImage);
            }

            txtName.Text = user.FullName;
            txtCompanyName.Text = user.CompanyName;
            txtJobTitle.Text = user.JobTitle;
            txtEmail.Text = user.Email;

            txtPhone.Text = user.Phone;
            // The phone label is removed from the layout (Gone, not just invisible) when the user
            // has no phone number.
            txtPhone.Visibility = String.IsNullOrWhiteSpace(user.Phone) ? ViewStates.Gone : ViewStates.Visible;

            etJobTitle.Text = user.JobTitle;
            etEmail.Text = user.Email;
            etPhone.Text = user.Phone;
            etAboutMe.Text = user.About;
            etLinkedin.Text = String.IsNullOrWhiteSpace(user.LinkedIn) ? "https://www.linkedin.com/in/" : user.LinkedIn;
            etTwitter.Text = String.IsNullOrWhiteSpace(user.Twitter) ? "https://twitter.com/" : user.Twitter;
            etXing.Text = String.IsNullOrWhiteSpace(user.Xing) ? "https://www.xing.com/profile/" : user.Xing;
            etFacebook.Text = String.IsNullOrWhiteSpace(user.Facebook) ? "https://www.facebook.com/" : user.Facebook;
            etWebsite.Text = String.IsNullOrWhiteSpace(user.Website) ? "http://" : user.Website;
            switchShareLocation.Checked = user.IsShareLocationEnabled;
            switchEmailVisible.Checked = user.IsEmailVisible;

            userTags.PopulateTags(tags, true);
            userIndustriesIam.PopulateIndustries(industriesIam, true);
            userIndustriesIamInterested.PopulateIndustries(industriesIamInterested, true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Skips inflating the menu when the fragment is no longer attached to an activity.
            if (!IsAdded)
            {
                return;
            }

            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.save, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The save runs fire-and-forget; returning true marks the item as handled right away.
            if (item.ItemId == Resource.Id.save)
            {
                HandleSaveAsync().Forget();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Order matters: validation, then the connectivity check, both before the keyboard is
        /// hidden or the dialog is shown, so a rejected save leaves the screen as it was.
        /// </summary>
        private async Task HandleSaveAsync()
        {
            if (!IsValid())
            {
                return;
            }
            if (!CheckInternetConnection())
            {
                return;
            }

            KeyboardHelper.HideKeyboard(Activity);
            progressDialog.Show();
            try
            {
                // Edits are written into the shared `user` object before UpdateAsync is called, so
                // they remain on that object even if the call throws.
                user.JobTitle = etJobTitle.Text.Trim();
                user.Email = etEmail.Text.Trim();
                user.Phone = etPhone.Text.Trim();
                user.IsShareLocationEnabled = switchShareLocation.Checked;
                user.IsEmailVisible = switchEmailVisible.Checked;
                user.About = etAboutMe.Text.Trim();

                var linkedin = etLinkedin.Text.Trim();
                var twitter = etTwitter.Text.Trim();
                var xing = etXing.Text.Trim();
                var facebook = etFacebook.Text.Trim();
                var website = etWebsite.Text.Trim();

                user.LinkedIn = (linkedin == "https://www.linkedin.com/in/") ? null : linkedin;
                user.Twitter = (twitter == "https://twitter.com/") ? null : twitter;
                user.Xing = (xing == "https://www.xing.com/profile/") ? null : xing;
                user.Facebook = (facebook == "https://www.facebook.com/") ? null : facebook;
                user.Website = (website == "http://") ? null : website;

                // The selections currently marked in the tag and industry views replace the user's
                // lists.
                user.Tags = userTags.GetSelectedTags();
                user.IndustriesIam = userIndustriesIam.GetSelectedIndustries();
                user.IndustriesIamInterestedIn = userIndustriesIamInterested.GetSelectedIndustries();


                await userService.UpdateAsync(user);

                // The dialog is hidden before navigating. Activity can be null if the fragment was
                // detached during the await, and then the method just stops.
                HideProgressDialog();

                var act = Activity;
                if (act == null)
                {
                    return;
                }
               
                // A successful save leaves the edit screen through the activity's back handling.
                act.OnBackPressed();
            }
            catch (Exception ex)
            {
                // On failure the dialog is hidden, the error is logged and shown, and the screen
                // stays open with the edits still in place.
                HideProgressDialog();
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }

        }

        /// <summary>
        /// Does nothing once the view is destroyed; dismissal is attempted only while the dialog is
        /// showing, and any exception from Dismiss is logged rather than rethrown.
        /// </summary>
        private void HideProgressDialog()
        {
            if (IsViewDestroyed)
            {
                return;
            }
            try
            {
                if (progressDialog != null && progressDialog.IsShowing)
                {
                    progressDialog.Dismiss();
                }
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which focuses that field and
        /// sets an error with the alert icon, so at most one error is shown per save attempt. Job
        /// title and email are required, and the email must also pass IsValidEmail.
        /// </summary>
        private bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(etJobTitle.Text))
            {
                etJobTitle.RequestFocus();
                etJobTitle.SetError(GetString(Resource.String.RequiredFieldText), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            if (string.IsNullOrWhiteSpace(etEmail.Text))
            {
                etEmail.RequestFocus();
                etEmail.SetError(GetString(Resource.String.EmailRequiredText), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            if (!ValidatorHelper.IsValidEmail(etEmail.Text))
            {
                etEmail.RequestFocus();
                etEmail.SetError(GetString(Resource.String.InvalidEmailText), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            if (!string.IsNullOrWhiteSpace(etLinkedin.Text) &&
                !ValidatorHelper.IsValidUrl(etLinkedin.Text))
            {
                etLinkedin.RequestFocus();
                etLinkedin.SetError(GetString(Resource.String.InvalidURLText), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            if (!string.IsNullOrWhiteSpace(etTwitter.Text) &&
                !ValidatorHelper.IsValidUrl(etTwitter.Text))
            {
                etTwitter.RequestFocus();
                etTwitter.SetError(GetString(Resource.String.InvalidURLText), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            if (!string.IsNullOrWhiteSpace(etXing.Text) &&
                !ValidatorHelper.IsValidUrl(etXing.Text))
            {
                etXing.RequestFocus();
                etXing.SetError(GetString(Resource.String.InvalidURLText), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            if (!string.IsNullOrWhiteSpace(etFacebook.Text) &&
                !ValidatorHelper.IsValidUrl(etFacebook.Text))
            {
                etFacebook.RequestFocus();
                etFacebook.SetError(GetString(Resource.String.InvalidURLText), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }


            var web = etWebsite.Text.Trim();
            web = (web == "http://") ? null : web;
            if (!string.IsNullOrWhiteSpace(web) &&
                !ValidatorHelper.IsValidUrl(web))
            {
                etWebsite.RequestFocus();
                etWebsite.SetError(GetString(Resource.String.InvalidURLText), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }
            return true;
        }
    }
}
