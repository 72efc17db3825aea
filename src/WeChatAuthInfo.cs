/*
 * A column-mapped record of a third-party login, keyed by ID. It holds the provider's user id,
 * name, gender and avatar; the access token with its expiry values; the refresh token and token
 * secret; and union, open and uid identifiers. creden has no DataType attribute and holds a
 * Credential object alongside these columns.
 */
using UnityEngine;
using System;
using RabbitSQLite;

[Serializable]
public class WeChatAuthInfo : SQLTable
{

    [Key, DataType(SQLType.INTEGER)]
    public string ID;
    [DataType(SQLType.TEXT)]
    public string userID;// 提供商唯一ID
    [DataType(SQLType.TEXT)]
    public string userName;// 用户姓名
    [DataType(SQLType.TEXT)]
    public string userGender;// 用户性别
    [DataType(SQLType.TEXT)]
    public string userIcon;// 用户头像地址
    [DataType(SQLType.TEXT)]
    public string token;//获取到的AccessToken
    [DataType(SQLType.INTEGER)]
    public int expiresIn;//获取到的AccessToken申请时候的超时时间
    [DataType(SQLType.INTEGER)]
    public int expiresTime;//接受到数据的时间
    [DataType(SQLType.TEXT)]
    public string refresh_token;// 刷新TOKEN
    [DataType(SQLType.TEXT)]
    public string tokenSecret;//获取到的AccessToken绑定的一个参数
    [DataType(SQLType.TEXT)]
    public string unionID;//获取到的AccessToken后返回的这个渠道商所属的唯一ID,比如QQ就没有这个
    [DataType(SQLType.TEXT)]
    public string openID;//单独的QQ返回的OpenID
    [DataType(SQLType.TEXT)]
    public string uid;//获取到的AccessToken后返回的这个渠道商所属的唯一ID,比如QQ就没有这个
    [DataType(SQLType.TEXT)]
    public string openid;//单独的QQ返回的OpenID


    public Credential creden;
}
