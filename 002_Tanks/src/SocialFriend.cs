/*
 * Normalizes a friend record from one of three social sources into four strings: name, surname, id
 * and photo link. Each constructor maps one source's fields, and the object overload sets no
 * surname.
 */
using UnityEngine;
using com.playGenesis.VkUnityPlugin;
using Bravadex;
using System.Collections.Generic;

public class SocialFriend : MonoBehaviour {
    public string name;
    public string surname;
    public string socialId;
    public string photo;

    /// <summary>
    /// The numeric VK id is turned into a string so all sources share one id type.
    /// </summary>
    public SocialFriend(VKUser vkUser) {
        this.name = vkUser.first_name;
        this.surname = vkUser.last_name;
        this.socialId = vkUser.id.ToString();
        this.photo = vkUser.photo_200;
    }

    public SocialFriend(OKUserInfo okUser) {
        this.name = okUser.firstName;
        this.surname = okUser.lastName;
        this.socialId = okUser.uid;
        this.photo = okUser.pic1;
    }

    /// <summary>
    /// Expects keys id, name and picture.data.url. A missing key throws KeyNotFoundException, a
    /// value of the wrong type throws InvalidCastException, and surname stays null.
    /// </summary>
    public SocialFriend(object friend) {
        Dictionary<string, object> dict = (Dictionary<string, object>)friend;
        this.socialId = (string) dict ["id"];
        this.name = (string) dict ["name"];

        Dictionary<string, object> pictureField = (Dictionary<string, object>)dict["picture"];
        Dictionary<string, object> dataPictureField = (Dictionary<string, object>)pictureField["data"];
        this.photo = (string) dataPictureField ["url"];
    }
}
