/*
 * Holds one friend's id, name and photo address, and turns the downloaded photo into a sprite for
 * a UI image. A caller runs DownloadPhotoCoroutine as a coroutine. While it waits, PhotoLoading
 * reports true. Once the texture is stored, PhotoLoaded turns true and the image gets the sprite.
 * Until then, GetPhoto returns defaultPhoto.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Bravadex
{
    public class Friend {

        public string uid;
        public string name;
        public string photoURL;

        public Texture2D photo;
        public Sprite defaultPhoto;
        public bool selected;
        private bool loading;

        //Constructor class
        public Friend(string uid, string name, string photo, Sprite defaultPhoto) {
            this.uid = uid;
            this.name = name;
            this.photoURL = photo;
            this.defaultPhoto = defaultPhoto;
        }

        //Check if friend photo loaded
        public bool PhotoLoaded() {
            return photo != null;
        }

        //Check if friend photo is loading
        public bool PhotoLoading() {
            return loading;
        }

        //Get Sprite from Texture2D
        public Sprite GetPhoto() {
            if(photo != null) {
                // The rect spans the whole texture (for example 0,0 to 128x128), and the 0.5 pivot
                // centres the sprite.
                return Sprite.Create(photo, 
                    new Rect(0, 0, photo.width, photo.height), 
                    new Vector2(.5f, .5f));
            } else {
                return defaultPhoto;
            }
        }

        //Download photo from URL
        public IEnumerator DownloadPhotoCoroutine(Image image) {
            WWW www = new WWW(photoURL);
            // Set before yielding, so callers see the download as in progress while the coroutine
            // waits.
            this.loading = true;
            yield return www;
            if (string.IsNullOrEmpty(www.error)) {
                this.photo = www.texture;
            }
            www.Dispose();
            this.loading = false;
            image.sprite = GetPhoto();
        }       
    }
}
