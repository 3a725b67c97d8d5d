/*
 * Talks to a livery web service over HTTP: it uploads an image with a session ticket, downloads or
 * probes an image by player id, and touches or deletes the stored one. Each call reads its
 * endpoint from GameController's multiplayer URL config, starts a coroutine on this component and
 * reports through an onFinish/onError pair. Transport errors and unexpected status codes both go
 * to onError. SendLiveryFromBOImageHolder chains these calls, choosing among them from the image
 * in BOImageHolder and a "liveryChanged" PlayerPrefs flag, which Update can also set or clear. One
 * instance persists across scene loads through the static Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using Random = UnityEngine.Random;
using BusSimulator.Backend.Client;
using System.Security.Cryptography.X509Certificates;

namespace BusSimulator.Modules
{
    public class BussidAPI : MonoBehaviour
    {
        /// <summary>
        /// Holds the first BussidAPI to run Awake. A later copy destroys its own GameObject in
        /// Awake, which leaves this one as the live instance across scene loads.
        /// </summary>
        public static BussidAPI Instance { get; set; }
        /// <summary>
        /// Supplies playfabSessionTicket for the upload, touch and delete requests built in
        /// SendLiveryFromBOImageHolder, so it must be assigned before that method runs.
        /// </summary>
        public Account account;
        TextureHelper texHelper;

        /// <summary>
        /// Request flags that Update polls each frame. ResetLiveryChanged deletes the
        /// "liveryChanged" PlayerPrefs key, SetLiveryChanged sets it to 1, and each flag returns to
        /// false once handled, so every request is applied once.
        /// </summary>
        public bool ResetLiveryChanged;
        public bool SetLiveryChanged;

        private void Awake()
        {
            // Only the first instance is kept and marked to survive scene changes; any later one
            // removes its whole GameObject.
            if (Instance == null)
            {
                DontDestroyOnLoad(gameObject);
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
            texHelper = new TextureHelper();
        }

        private void Update()
        {
            // If both flags are set in the same frame, the delete runs first and the set second,
            // so the key ends at 1.
            if (ResetLiveryChanged)
            {
                ResetLiveryChanged = false;
                PlayerPrefs.DeleteKey("liveryChanged");
            }
            if (SetLiveryChanged)
            {
                SetLiveryChanged = false;
                PlayerPrefs.SetInt("liveryChanged", 1);
            }
        }

        /// <summary>
        /// Returns at once, and the result arrives later through a callback. onFinish gets any 200
        /// reply, parsed from JSON; onError covers network failures and every other status. A 200
        /// whose JSON status is ERROR still reaches onFinish, so callers check APIResponse.status.
        /// </summary>
        public void Upload(UploadRequest uploadRequest, Action<APIResponse> onFinish, Action onError)
        {
            var url = GameController.Instance.database.gameConfig.multiplayer.apiURLConfig.liveryUploadURL;
            StartCoroutine(IEUpload(url, uploadRequest, onFinish, onError));
        }

        IEnumerator IEUpload(string url, UploadRequest request, Action<APIResponse> onFinish, Action onError)
        {
            Debug.Log("Uploading");
            // Multipart form: "session" carries the ticket and "file" the raw image bytes, with
            // the file name and MIME type chosen by imageType.
            WWWForm form = new WWWForm();
            form.AddField("session", request.session);
            if(request.imageType == ImageType.JPG)
            {
                form.AddBinaryData("file", request.file, "file.jpg", "image/jpg");
            }
            else if (request.imageType == ImageType.PNG)
            {
                form.AddBinaryData("file", request.file, "file.png", "image/png");
            }

            using (UnityWebRequest www = UnityWebRequest.Post(url, form))
            {
                // Suspends the coroutine until the request completes; the using block disposes the
                // request after the callbacks have run.
                yield return www.Send();

                if (www.isError)
                {                    
                    Debug.LogError(www.error);
                    onError();
                }
                else
                {
                    // A completed request can still fail at the HTTP level, so only status 200
                    // counts as success here.
                    if(www.responseCode == 200)
                    {
                        Debug.Log("Upload completed");
                        Debug.Log(www.downloadHandler.text);
                        // JsonUtility fills APIRawResponse's public status and msg fields from the
                        // matching JSON keys and ignores any other keys.
                        var responseResult = JsonUtility.FromJson<APIRawResponse>(www.downloadHandler.text);
                        onFinish(new APIResponse(responseResult));
                    }
                    else
                    {
                        Debug.LogError(www.responseCode);
                        onError();
                    }
                }
            }
        }

        public enum APIStatus
        {
            SUCCESS,
            ERROR
        }

        public enum ImageType
        {
            PNG,
            JPG
        }

        public class UploadRequest
        {
            public string session;
            public byte[] file;
            public ImageType imageType;
        }
        public struct APIResponse
        {
            public APIStatus status;
            public string msg;

            /// <summary>
            /// Maps the server's status text after upper-casing it. "success" or "Success" becomes
            /// SUCCESS; "error" or any other text, such as "pending", becomes ERROR, so an
            /// unexpected reply never reads as success.
            /// </summary>
            public APIResponse(APIRawResponse raw)
            {                
                msg = raw.msg;
                switch (raw.status.ToUpper())
                {
                    case "SUCCESS":
                        status = APIStatus.SUCCESS;
                        break;
                    case "ERROR":
                        status = APIStatus.ERROR;
                        break;
                    default:
                        status = APIStatus.ERROR;
                        break;
                }
            }
        }

        /// <summary>
        /// Reached only from the EXIST branch of SendLiveryFromBOImageHolder. It posts just the
        /// session ticket to liveryTouchURL, and any 200 counts as success without the body being
        /// read.
        /// </summary>
        void Touch(TouchRequest touchRequest, Action onFinish, Action onError)
        {
            var url = GameController.Instance.database.gameConfig.multiplayer.apiURLConfig.liveryTouchURL;
            StartCoroutine(IETouch(url, touchRequest, onFinish, onError));
        }

        IEnumerator IETouch(string url, TouchRequest touchRequest, Action onFinish, Action onError)
        {
            Debug.Log("touching");
            WWWForm form = new WWWForm();
            form.AddField("session", touchRequest.session);
            using (UnityWebRequest www = UnityWebRequest.Post(url, form))
            {
                yield return www.Send();

                if (www.isError)
                {
                    Debug.Log(www.error);
                    onError();
                }
                else
                {
                    if (www.responseCode == 200)
                    {
                        Debug.Log("Touch success");
                        onFinish();
                    }
                    else
                    {
                        Debug.LogError(www.responseCode);
                        onError();
                    }
                }
            }
        }
        public class TouchRequest
        {
            public string session;
        }

        public void Get(GetRequest request, Action<GetResult> onFinish, Action onError)
        {
            var url = GameController.Instance.database.gameConfig.multiplayer.apiURLConfig.liveryGetURL;
            StartCoroutine(IGet(url, request, onFinish, onError));
        }

        /// <summary>
        /// Builds the address as liveryGetURL + "/" + playfabId; a base of X and an id of ABC give
        /// X/ABC. It uses the legacy WWW class, and success needs both an empty error and a
        /// decodable texture, otherwise onError runs.
        /// </summary>
        IEnumerator IGet(string url, GetRequest request, Action<GetResult> onFinish, Action onError)
        {            
            var requestUrl = url + "/" + request.playfabId;
            Debug.Log("Getting image from " + requestUrl);
            WWW www = new WWW(requestUrl);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
                onError();
            }
            else
            {
                if(www.texture != null)
                {
                    Debug.Log("Success");
                    var getResult = new GetResult();
                    getResult.image = www.texture;
                    onFinish(getResult);
                }                
                else
                {
                    onError();
                }
            }
        }
        public class GetRequest
        {
            public string playfabId;
        }
        public class GetResult
        {
            public Texture2D image;
        }

        /// <summary>
        /// Uses the same liveryGetURL as Get, but IHit sends HEAD, so only the status code comes
        /// back, not the image.
        /// </summary>
        void Hit(HitRequest hitRequest, Action<HitResult> onFinish, Action onError)
        {
            var url = GameController.Instance.database.gameConfig.multiplayer.apiURLConfig.liveryGetURL;
            StartCoroutine(IHit(url, hitRequest, onFinish, onError));
        }

        /// <summary>
        /// Turns the HEAD status into a HitResult. 200 means a stored livery exists and 404 means
        /// none does. Any other code, or a transport error, goes to onError, which
        /// SendLiveryFromBOImageHolder answers by uploading.
        /// </summary>
        IEnumerator IHit(string url, HitRequest request, Action<HitResult> onFinish, Action onError)
        {
            var reqUrl = url + "/" + request.playfabId;
            using (UnityWebRequest www = UnityWebRequest.Head(reqUrl))
            {
                yield return www.Send();

                if (www.isError)
                {
                    Debug.LogError("CAN'T HIT:"+www.error);
                    onError(); // fallback to upload
                }
                else
                {
                    Debug.LogError("HIT RESPONSE:" + www.responseCode);
                    if (www.responseCode == 200)
                    {
                        var hitResult = new HitResult();
                        hitResult.hitResultType = HitResultType.EXIST;
                        onFinish(hitResult);
                    }
                    else if (www.responseCode == 404)
                    {
                        var hitResult = new HitResult();
                        hitResult.hitResultType = HitResultType.NOT_EXIST;
                        onFinish(hitResult);
                    }
                    else
                    {
                        Debug.Log(www.error);
                        Debug.LogError("CAN'T HIT KODE TAK DIKENAL:" + www.error + " adalah:" + www.responseCode);
                        onError(); // fallback to upload
                    }
                }
            }
        }
        public class HitRequest
        {
            public string playfabId;
        }
        public class HitResult
        {
            public HitResultType hitResultType;
        }
        public enum HitResultType
        {
            EXIST,
            NOT_EXIST
        }

        /// <summary>
        /// Posts only the session ticket to liveryDeleteURL; onFinish runs on any 200 and only logs
        /// the response body.
        /// </summary>
        public void Delete(DeleteRequest deleteRequest, Action onFinish, Action onError)
        {
            var url = GameController.Instance.database.gameConfig.multiplayer.apiURLConfig.liveryDeleteURL;
            StartCoroutine(IDelete(url, deleteRequest, onFinish, onError));
        }

        IEnumerator IDelete(string url, DeleteRequest request, Action onFinish, Action onError)
        {
            Debug.Log("Deleting");
            WWWForm form = new WWWForm();
            form.AddField("session", request.session);

            using (UnityWebRequest www = UnityWebRequest.Post(url, form))
            {
                yield return www.Send();

                if (www.isError)
                {
                    Debug.LogError(www.error);
                    onError();
                }
                else
                {
                    if (www.responseCode == 200)
                    {
                        Debug.Log("Delete API call finished");
                        Debug.Log(www.downloadHandler.text);
                        onFinish();
                    }
                    else
                    {
                        Debug.LogError(www.responseCode);
                        onError();
                    }
                }
            }
        }

        public class DeleteRequest
        {
            public string session;
        }

        /// <summary>
        /// Shape of the upload reply's JSON; the status text is mapped to APIStatus by
        /// APIResponse's constructor.
        /// </summary>
        public struct APIRawResponse
        {
            public string status;
            public string msg;
        }

        /// <summary>
        /// Syncs the local livery with the server in four cases. Flag set with an image: upload,
        /// clearing the flag on success. Flag set without an image: delete. Flag clear with an
        /// image: a HEAD probe, then touch if the server has a copy or upload if it doesn't, and
        /// also upload when the probe fails. Flag clear without an image: onFinish at once.
        /// </summary>
        public void SendLiveryFromBOImageHolder(Action onFinish, Action onError)
        {
            // A missing key reads as 0, so a flag that was never set, or was deleted by Update,
            // counts as unchanged.
            bool liveryChanged = PlayerPrefs.GetInt("liveryChanged", 0) == 1;
            // Built up front from BOImageHolder's encoded bytes and image type, though only the
            // upload paths send it.
            UploadRequest uploadRequest = new UploadRequest();
            uploadRequest.file = BOImageHolder.Instance.sendData;
            uploadRequest.imageType = BOImageHolder.Instance.sendDataImageType;
            uploadRequest.session = account.playfabSessionTicket;

            if (liveryChanged)
            {
                // resizedTex decides whether a local livery exists; the bytes actually sent come
                // from sendData, read above.
                if(BOImageHolder.Instance.resizedTex != null)
                {
                    EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Uploading Livery", LoadingMode.Text));
                    Upload(uploadRequest, (response) =>
                    {
                        // The flag is cleared only after the server reports SUCCESS. On ERROR or a
                        // failed request it stays 1, so the next call uploads again.
                        if(response.status == APIStatus.SUCCESS)
                        {
                            onFinish();
                            PlayerPrefs.SetInt("liveryChanged", 0);
                        }else if (response.status == APIStatus.ERROR)
                        {
                            onError();                            
                        }
                    }, onError);
                }
                else
                {
                    EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Deleting Livery", LoadingMode.Text));
                    DeleteRequest deleteRequest = new DeleteRequest();
                    deleteRequest.session = account.playfabSessionTicket;

                    // Cleared only once the delete succeeds, so a failed delete is retried.
                    Delete(deleteRequest, () => { PlayerPrefs.SetInt("liveryChanged", 0); onFinish(); }, onError);
                }
            }
            else
            {
                if (BOImageHolder.Instance.resizedTex != null)
                {
                    HitRequest hitRequest = new HitRequest();
                    hitRequest.playfabId = GameController.Instance.userAccountInfo.PlayFabId;
                    EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Hit Livery", LoadingMode.Text));
                    // Probes by PlayFab id rather than by session; the HEAD result alone decides
                    // between touch and upload.
                    Hit(hitRequest, (hitResult) =>
                    {
                        Debug.Log("HIT RESULT:" + hitResult.hitResultType);
                        switch (hitResult.hitResultType)
                        {
                            case HitResultType.EXIST:
                                { 
                                    // do touch
                                    EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Touch Livery", LoadingMode.Text));
                                    TouchRequest touchRequest = new TouchRequest();
                                    touchRequest.session = account.playfabSessionTicket;                                   
                                    Touch(touchRequest, () =>
                                    {
                                        onFinish();
                                    }, () =>
                                    {
                                        onError();
                                    });                                    
                                }
                                break;
                            case HitResultType.NOT_EXIST:
                                {
                                    // do upload
                                    EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Uploading Livery", LoadingMode.Text));
                                    // The server has no copy even though nothing changed locally,
                                    // so the current image is uploaded and the flag cleared on
                                    // success.
                                    Upload(uploadRequest, (apiResponse) =>
                                    {
                                        if (apiResponse.status == APIStatus.SUCCESS)
                                        {
                                            onFinish();
                                            PlayerPrefs.SetInt("liveryChanged", 0);
                                        }
                                        else
                                        {                                            
                                            Debug.LogError("Failed upload livery");
                                            onError();
                                        }
                                    }, () =>
                                    {
                                        onError();
                                    });
                                }
                                break;
                        }
                    }, () =>
                    {
                        // The probe failed or returned an unknown status, so this falls back to a
                        // full upload with the same handling as the NOT_EXIST branch.
                        Debug.LogError("Error fallback hit");
                        EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Uploading Livery", LoadingMode.Text));
                        Upload(uploadRequest, (apiResponse) =>
                        {
                            if (apiResponse.status == APIStatus.SUCCESS)
                            {
                                onFinish();
                                PlayerPrefs.SetInt("liveryChanged", 0);
                            }
                            else
                            {
                                Debug.LogError("Failed upload livery");
                                onError();
                            }
                        }, () =>
                        {
                            onError();
                        });
                    });
                }
                else
                {
                    // No local image and no change, so it finishes without any network call.
                    onFinish();
                }
            }
        }
    }
}
