/*
 * Streams the livery bytes prepared by BOImageHolder to the other clients as buffered SetImage
 * RPCs. Each chunk holds at most packageLength bytes and carries its start offset, end offset and
 * the total length, with sendImageDelay seconds between chunks. If an empty image is requested, a
 * single RPC with null data and zero lengths is sent instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BusSimulator;
using BusSimulator.Modules;
using UnityEngine;
using VacuumShaders.TextureExtensions;

public class BOImageStreamer : MonoBehaviour {
    public float sendImageDelay = 0.5f;

    /// <summary>
    /// Maximum number of bytes carried by one SetImage RPC.
    /// </summary>
    private int packageLength = 50000;

	
    public IEnumerator loadImageRoutine(PhotonView photonView, bool sendEmptyImage, float sendSecondsDelay, Action<Texture2D> onTextureLoaded = null){
        if(BOImageHolder.Instance.resizedTex == null){
            Debug.LogError("Tex was null");
        }

        if(sendEmptyImage){
            Debug.Log("Send empty image");
            // Buffered RPCs are also delivered to players who join the room later.
            photonView.RPC("SetImage", PhotonTargets.OthersBuffered, null, PhotonNetwork.player.UserId, 0, 0, 0);

            if(onTextureLoaded != null) {
                onTextureLoaded(null);
            }

            yield break;
        }

        //should be called before sending every part of image
        if(onTextureLoaded != null) {
            onTextureLoaded(BOImageHolder.Instance.resizedTex);
        }

        Debug.Log("Waiting for sendSecondsDelay");
        yield return new WaitForSeconds(sendSecondsDelay);
        Debug.Log("End of frame sendsSecondDelay");
    
        int dataLength = BOImageHolder.Instance.sendData.Length;

        //Determine how many package needs to be sent
        int sendTimes = (int)Mathf.Ceil (dataLength / (float)packageLength);

        Debug.Log("data length:" + dataLength);
        Debug.Log("send times:" + sendTimes);

        int startLength = 0;
        int endLength = 0;
        for(int itSendTimes = 0; itSendTimes < sendTimes; itSendTimes++){
            //Just initializing startLength datawise
            if(endLength > 0){
                startLength = endLength;
            }
            else{
                startLength = itSendTimes * packageLength;
            }

            //Calculating new endLength
            endLength = (itSendTimes + 1) * packageLength;
            
            // The last chunk is cut off at the total data length.
            if(endLength > dataLength){
                endLength = dataLength;
            }
            
            int currentPackageLength = endLength - startLength; 
            byte[] package = new byte[currentPackageLength];
            
            
            Buffer.BlockCopy (BOImageHolder.Instance.sendData, startLength, package, 0, package.Length);
            
            Debug.Log("send from " + startLength + " to " + endLength + ". dataLength:" + dataLength);
            photonView.RPC ("SetImage", PhotonTargets.OthersBuffered, package, PhotonNetwork.player.UserId, startLength, endLength, dataLength);

            yield return new WaitForSeconds(sendImageDelay);
        }
    }

}
