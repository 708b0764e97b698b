/*
 * Defines the JSON data shapes that a chat, order and product client exchanges with a marketplace
 * service. They cover outgoing chat messages of several kinds, command envelopes that carry a cmd
 * string and a data payload, login session tokens with their cookies, and response bodies for
 * invoices, product listings, conversation history and the current user. Every class is nested in
 * BukalapakData and holds only auto-properties, so all behaviour comes from how the serializer
 * maps JSON keys onto them. The Newtonsoft.Json attribute on one property shows which serializer
 * is meant, and the snake_case property names match the JSON keys directly. Lists that have an
 * initializer start out empty; every other reference property stays null until it is assigned or
 * read from JSON.
 */
using System;
using System.Collections.Generic;

namespace AlteRen
{
    /// <summary>
    /// Serves only as an outer container with no members of its own, so every model is named
    /// BukalapakData.X and nested names such as Produk or GetName cannot clash with other types in
    /// AlteRen.
    /// </summary>
    public class BukalapakData
    {
        /// <summary>
        /// Outgoing plain text message: content carries the text, and types lists the per-message
        /// descriptors. client_time and partner_id are plain strings, so whatever format the caller
        /// puts in them is written unchanged.
        /// </summary>
        public class BukalapakMsgText
        {
            /// <summary>
            /// Starts as an empty list, so a text message with no descriptors serializes types as
            /// [] rather than null. When Newtonsoft populates an existing object, it reuses this
            /// list and appends to it instead of replacing it.
            /// </summary>
            public List<BukalapakMsgType> types { get; set; } = new List<BukalapakMsgType>();
            public string content { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }

        }

        /// <summary>
        /// Descriptor entry shared by text messages and by both referenced-message classes
        /// (BukalapakMsgReplyTextRefrencedMsg and BuakalapakMsgReplyImageTypeRefrencedMessage).
        /// Because of that sharing, a change here alters three payload shapes at once. height and
        /// width are strings, so image dimensions go out as JSON strings, not numbers.
        /// </summary>
        public class BukalapakMsgType
        {
            public string height { get; set; }
            public string type { get; set; }

            /// <summary>
            /// Only this property is dropped from the output when it is null, so an entry without a
            /// reference carries just height, type and width. An unset type, height or width is
            /// still written as an explicit null.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string reference_type { get; set; }
            public string width { get; set; }
        }

        /// <summary>
        /// Image message with the same content, client_time and partner_id envelope as the text
        /// message. Its descriptor type has no reference_type, so an image entry cannot carry a
        /// reference.
        /// </summary>
        public class BukalapakMsgImage
        {
            public List<BukalapakMsgTypeImage> types { get; set; } = new List<BukalapakMsgTypeImage>();
            public string content { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// Has no null-handling attribute, so an unset height or width is serialized as null
        /// instead of being left out.
        /// </summary>
        public class BukalapakMsgTypeImage
        {
            public string type { get; set; }
            public string height { get; set; }
            public string width { get; set; }
        }
        /// <summary>
        /// Product-share message that nests two lists: types holds BukalapakmsgTypeDiProduk
        /// entries, and each of those holds a products list. Both levels start empty, so a message
        /// built without products serializes as types: [] rather than null.
        /// </summary>
        public class BukalapakMsgProduk
        {
            public List<BukalapakmsgTypeDiProduk> types { get; set; } = new List<BukalapakmsgTypeDiProduk>();
            public string content { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// A product reference made of three strings. The id is text, so it is never parsed as a
        /// number here.
        /// </summary>
        public class BukalapakMsgTypeProduk
        {
            public string id { get; set; }
            public string name { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Pairs a type string with the list of products that entry refers to. The products list
        /// starts empty, so entries can be added without a null check.
        /// </summary>
        public class BukalapakmsgTypeDiProduk
        {
            public string type { get; set; }
            public List<BukalapakMsgTypeProduk> products { get; set; } = new List<BukalapakMsgTypeProduk>();
        }
        /// <summary>
        /// Reply-to-text message. Unlike BukalapakMsgText, types has no initializer, so it is null
        /// until the caller assigns a list and is written as null if left unset.
        /// </summary>
        public class BukalapakMsgReplyText
        {
            public string content { get; set; }
            public List<BukalapakMsgReplyTextTypes> types { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// Wraps the quoted message under referenced_message. The reply's own text stays in the
        /// outer content field.
        /// </summary>
        public class BukalapakMsgReplyTextTypes
        {
            public string type { get; set; }
            public BukalapakMsgReplyTextRefrencedMsg referenced_message { get; set; }
        }

        /// <summary>
        /// The quoted message itself. id is long?, so a JSON null or missing id reads as null
        /// instead of failing. Its types reuse BukalapakMsgType, so the null-omitting
        /// reference_type applies inside quotes too.
        /// </summary>
        public class BukalapakMsgReplyTextRefrencedMsg
        {
            public string content { get; set; }
            public long? id { get; set; }
            public string sender { get; set; }
            public List<BukalapakMsgType> types { get; set; } = new List<BukalapakMsgType>();
        }

        /// <summary>
        /// Another product message with the same outer shape as BukalapakMsgProduk, but backed by
        /// its own descriptor and product classes. Changes to one of the two do not carry over to
        /// the other.
        /// </summary>
        public class BukalapakMsgProdukKu
        {
            public string content { get; set; }
            public List<BukalapakMsgProdukKuTypes> types { get; set; } = new List<BukalapakMsgProdukKuTypes>();
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// Same layout as BukalapakmsgTypeDiProduk: a type string plus a products list that starts
        /// empty.
        /// </summary>
        public class BukalapakMsgProdukKuTypes
        {
            public string type { get; set; }
            public List<BukalapakMsgProductKuProducts> products { get; set; } = new List<BukalapakMsgProductKuProducts>();
        }

        /// <summary>
        /// Same three string fields as BukalapakMsgTypeProduk, so JSON written from one class reads
        /// into the other.
        /// </summary>
        public class BukalapakMsgProductKuProducts
        {
            public string id { get; set; }
            public string name { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Reply-with-image message. types is List&lt;object&gt;, so one list can hold both a
        /// BukalapakMsgReplyImageTypes entry and a BukalapakMsgReplyImageTypesImage entry, and each
        /// element is written using its runtime type. Read back with Newtonsoft, the elements come
        /// out as JObject values rather than either class.
        /// </summary>
        public class BukalapakMsgReplyImage
        {
            public string content { get; set; }
            public List<object>? types { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// Image-dimension element for the mixed types list of BukalapakMsgReplyImage. Its
        /// dimensions are strings, as in the other image descriptors.
        /// </summary>
        public class BukalapakMsgReplyImageTypes
        {
            public string type { get; set; }
            public string height { get; set; }
            public string width { get; set; }
        }

        /// <summary>
        /// Reference element for the same mixed list. It carries the quoted message under
        /// referenced_message.
        /// </summary>
        public class BukalapakMsgReplyImageTypesImage
        {
            public string type { get; set; }
            public BuakalapakMsgReplyImageTypeRefrencedMessage referenced_message { get; set; }
        }

        /// <summary>
        /// Unlike the other referenced-message classes, id here is a non-nullable long. A JSON null
        /// id fails to deserialize, and an unset id is written as 0.
        /// </summary>
        public class BuakalapakMsgReplyImageTypeRefrencedMessage
        {
            public string content { get; set; }
            public long id { get; set; }
            public string sender { get; set; }
            public List<BukalapakMsgType> types { get; set; } = new List<BukalapakMsgType>();
        }
        /// <summary>
        /// Transaction-share message. types has no initializer, so it is null until assigned.
        /// </summary>
        public class BukalapakMsgTransaction
        {
            public string content { get; set; }
            public List<BukalapakMsgTransactionTypes> types { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// Links a message to an order: id, invoice_id and transaction_id are all strings, so
        /// numeric ids are sent as text.
        /// </summary>
        public class BukalapakMsgTransactionTypes
        {
            public string id { get; set; }
            public string invoice_id { get; set; }
            public string transaction_id { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Reply-to-an-image text message. It uses its own class chain, so its descriptors do not
        /// share the null-omitting reference_type of BukalapakMsgType.
        /// </summary>
        public class BukalapakMsgReplyTextFromImage
        {
            public string content { get; set; }
            public List<BukalapakMsgReplyTextFromImageTypes> types { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// Same wrapper pattern as BukalapakMsgReplyTextTypes, but it points to the image-specific
        /// quoted-message class.
        /// </summary>
        public class BukalapakMsgReplyTextFromImageTypes
        {
            public string type { get; set; }
            public BukalapakMsgReplyTextFromImageRefrencedMsg referenced_message { get; set; }
        }

        /// <summary>
        /// id is long?, so an absent or null id reads as null. types has no initializer and stays
        /// null unless it is assigned or present in the JSON.
        /// </summary>
        public class BukalapakMsgReplyTextFromImageRefrencedMsg
        {
            public string content { get; set; }
            public long? id { get; set; }
            public string sender { get; set; }
            public List<BukalapakMsgReplyTextFromImageRefrencedMsgTypes> types { get; set; }
        }

        /// <summary>
        /// Descriptor of the quoted image. All four strings have no null handling, so an unset
        /// reference_type is written as null here, unlike in BukalapakMsgType.
        /// </summary>
        public class BukalapakMsgReplyTextFromImageRefrencedMsgTypes
        {
            public string height { get; set; }
            public string reference_type { get; set; }
            public string type { get; set; }
            public string width { get; set; }
        }

        /// <summary>
        /// Image reply to an image. As in BukalapakMsgReplyImage, types is List&lt;object&gt; and
        /// can mix a Types1 dimension entry with a Types2 reference entry in one list.
        /// </summary>
        public class BukalapakMsgReplyImageFromImage
        {
            public string content { get; set; }
            public List<object>? types { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// Dimension element for the image being sent in BukalapakMsgReplyImageFromImage.
        /// </summary>
        public class BukalapakMsgReplyImageFromImageTypes1
        {
            public string type { get; set; }
            public string height { get; set; }
            public string width { get; set; }
        }

        /// <summary>
        /// Reference element that carries the quoted image message for the same mixed list.
        /// </summary>
        public class BukalapakMsgReplyImageFromImageTypes2
        {
            public string type { get; set; }
            public BukalapakMsgReplyImageFromImageTypesReferencedMsg referenced_message { get; set; }
        }

        /// <summary>
        /// Quoted image message with a nullable id and its own descriptor list, which stays null
        /// until assigned.
        /// </summary>
        public class BukalapakMsgReplyImageFromImageTypesReferencedMsg
        {
            public string content { get; set; }
            public long? id { get; set; }
            public string sender { get; set; }
            public List<BukalapakMsgReplyImageFromImageTypesReferencedMsgtypes> types { get; set; }
        }

        /// <summary>
        /// Same four string fields as BukalapakMsgReplyTextFromImageRefrencedMsgTypes, kept as a
        /// separate class.
        /// </summary>
        public class BukalapakMsgReplyImageFromImageTypesReferencedMsgtypes
        {
            public string height { get; set; }
            public string reference_type { get; set; }
            public string type { get; set; }
            public string width { get; set; }
        }

        /// <summary>
        /// Text reply to a product message. The quoted message's descriptors carry a products list
        /// instead of image dimensions.
        /// </summary>
        public class BukalapakMsgReplyTextFromProducts
        {
            public string content { get; set; }
            public List<BukalapakMsgReplyTextFromProductsTypes> types { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        public class BukalapakMsgReplyTextFromProductsTypes
        {
            public string type { get; set; }
            /// <summary>
            /// Holds the quoted product message for this reply under referenced_message.
            /// </summary>
            public BukalapakMsgReplyTextFromProductsReferencedMsg referenced_message { get; set; }
        }

        /// <summary>
        /// id is long?, so a missing or null id on the quoted message reads as null.
        /// </summary>
        public class BukalapakMsgReplyTextFromProductsReferencedMsg
        {
            public string content { get; set; }
            public long? id { get; set; }
            public string sender { get; set; }
            public List<BukalapakMsgReplyTextFromProductsReferencedMsgTypes> types { get; set; }
        }

        /// <summary>
        /// The products list has no initializer, so it is null rather than empty until assigned or
        /// read.
        /// </summary>
        public class BukalapakMsgReplyTextFromProductsReferencedMsgTypes
        {
            public List<BukalapakMsgReplyTextFromProductsReferencedMsgProduct> products { get; set; }
            public string reference_type { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Product reference inside a quoted message, with the same id, name and url strings used
        /// elsewhere.
        /// </summary>
        public class BukalapakMsgReplyTextFromProductsReferencedMsgProduct
        {
            public string id { get; set; }
            public string name { get; set; }
            public string url { get; set; }
        }
        /// <summary>
        /// Image reply to a product message. types is List&lt;object&gt;, so a Types1 dimension
        /// entry and a Types2 reference entry can share the list.
        /// </summary>
        public class BukalapakMsgReplyImageFromProducts
        {
            public string content { get; set; }
            public List<object>? types { get; set; }
            public string client_time { get; set; }
            public string partner_id { get; set; }
        }

        /// <summary>
        /// Dimension element for the image part of BukalapakMsgReplyImageFromProducts.
        /// </summary>
        public class BukalapakMsgReplyImageFromProductsTypes1
        {
            public string type { get; set; }
            public string height { get; set; }
            public string width { get; set; }
        }
        /// <summary>
        /// Reference element that points at the quoted product message.
        /// </summary>
        public class BukalapakMsgReplyImageFromProductsTypes2
        {
            public string type { get; set; }
            public BukalapakMsgReplyImageFromProductsReferencedMsg referenced_message { get; set; }
        }

        /// <summary>
        /// Quoted product message with a nullable id, so null or absent ids are accepted.
        /// </summary>
        public class BukalapakMsgReplyImageFromProductsReferencedMsg
        {
            public string content { get; set; }
            public long? id { get; set; }
            public string sender { get; set; }
            public List<BukalapakMsgReplyImageFromProductsReferencedMsgTypes> types { get; set; }
        }

        /// <summary>
        /// Same fields as BukalapakMsgReplyTextFromProductsReferencedMsgTypes. Its products list
        /// stays null until assigned.
        /// </summary>
        public class BukalapakMsgReplyImageFromProductsReferencedMsgTypes
        {
            public List<BukalapakMsgReplyImageFromProductsReferencedMsgTypesProduct> products { get; set; }
            public string reference_type { get; set; }
            public string type { get; set; }
        }

        public class BukalapakMsgReplyImageFromProductsReferencedMsgTypesProduct
        {
            public string id { get; set; }
            public string name { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Command envelope: cmd names the command and data holds one message record, so one class
        /// covers any message kind that fits BukalapakDatas.
        /// </summary>
        public class BukalapakSaveMessageTextAndImage
        {
            public string cmd { get; set; }
            public BukalapakDatas data { get; set; }
        }

        /// <summary>
        /// One flat message record that can represent text, image, product, reply and transaction
        /// messages, because its types elements combine the fields of all those shapes. msg_sv_ts
        /// is a non-nullable long, so a JSON null there fails to read and a missing value stays 0.
        /// </summary>
        public class BukalapakDatas
        {
            public string content { get; set; }
            /// <summary>
            /// Non-nullable bool, so a missing key reads as false and a JSON null fails.
            /// </summary>
            public bool is_prpnd { get; set; }
            public string msg { get; set; }
            /// <summary>
            /// Declared as object, so it takes whatever JSON value arrives. With Newtonsoft an
            /// integer comes back as a boxed long, text as a string, and null stays null, so
            /// readers must check the runtime type before using it.
            /// </summary>
            public object? msg_cl_ts { get; set; }
            public long msg_sv_ts { get; set; }
            public string rcvr_id { get; set; }
            public string sndr_id { get; set; }
            public string trigger { get; set; }
            /// <summary>
            /// Starts empty, so a record whose JSON lacks types still gives an empty list rather
            /// than null.
            /// </summary>
            public List<BukalapakDatasType> types { get; set; } = new List<BukalapakDatasType>();
        }

        /// <summary>
        /// Union of every descriptor field. Image dimensions, reference_type, products,
        /// referenced_message and the three transaction ids all sit here, and any of them missing
        /// from a given JSON element is left null.
        /// </summary>
        public class BukalapakDatasType
        {
            public string height { get; set; }
            public string? reference_type { get; set; }
            public string type { get; set; }
            public string width { get; set; }
            public List<BukalapakDatasTypeProduct>? products { get; set; }
            /// <summary>
            /// The nested quote uses BukalapakDatasReply, whose non-nullable long id turns a JSON
            /// null id into a read failure.
            /// </summary>
            public BukalapakDatasReply referenced_message { get; set; }
            public string id { get; set; }
            public string invoice_id { get; set; }
            public string transaction_id { get; set; }
        }

        public class BukalapakDatasTypeProduct
        {
            public string id { get; set; }
            public string name { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Quoted message inside a BukalapakDatas record. Its types start as an empty list.
        /// </summary>
        public class BukalapakDatasReply
        {
            public string content { get; set; }
            public long id { get; set; }
            public string sender { get; set; }
            public List<BukalapakDatasTypesReply> types { get; set; } = new List<BukalapakDatasTypesReply>();
        }

        /// <summary>
        /// Same fields as BukalapakDatasType minus referenced_message, so a quote can carry image,
        /// product or transaction descriptors but cannot itself contain another quote.
        /// </summary>
        public class BukalapakDatasTypesReply
        {
            public string height { get; set; }
            public string? reference_type { get; set; }
            public string type { get; set; }
            public string width { get; set; }
            public List<BukalapakDatasTypeProduct>? products { get; set; }
            public string id { get; set; }
            public string invoice_id { get; set; }
            public string transaction_id { get; set; }
        }

        /// <summary>
        /// Minimal command envelope with no payload fields.
        /// </summary>
        public class BukalapakPing
        {
            public string cmd { get; set; }
            /// <summary>
            /// The target-typed new() creates a plain object, which Newtonsoft writes as an empty
            /// JSON object {}, so data appears as {} rather than null.
            /// </summary>
            public object data { get; set; } = new();
        }

        /// <summary>
        /// Login session: the access and refresh tokens plus created_at, expires_at and expires_in
        /// as longs. Nothing here computes or checks expiry; the numbers are stored exactly as they
        /// are received or set. Cookies groups the three cookies kept alongside the tokens.
        /// </summary>
        public class BukalapakSessionData
        {
            public string access_token { get; set; }
            public long created_at { get; set; }
            public long expires_at { get; set; }
            public long expires_in { get; set; }
            public string refresh_token { get; set; }
            public string scope { get; set; }
            public string token_type { get; set; }
            public string user_id { get; set; }
            public BukalapakSessionCookies Cookies { get; set; }
        }

        /// <summary>
        /// Holds three System.Net.Cookie instances, so each cookie keeps its name, value, domain,
        /// path and expiry together. Each property is null until it is assigned.
        /// </summary>
        public class BukalapakSessionCookies
        {
            public System.Net.Cookie TxxdsCookie { get; set; }
            public System.Net.Cookie CtId { get; set; }
            public System.Net.Cookie contactor { get; set; }
        }

        /// <summary>
        /// Product summary with every field a nullable string, including Price and Stock. Values
        /// are therefore never parsed as numbers here, and any field may be null. Its PascalCase
        /// names differ from the snake_case used by the other models.
        /// </summary>
        public class Produk
        {
            public string? Id { get; set; }
            public string? Name { get; set; }
            public string? Image { get; set; }
            public string? Url { get; set; }
            public string? Price { get; set; }
            public string? Stock { get; set; }
            public string? Notes { get; set; }
        }
        /// <summary>
        /// Command envelope whose data holds a single long, last_rm_sv_ts. Its structure matches
        /// BukalapakPingValueServer, BukalapakPingServer and BukalapakPingOnlineServer: each pairs
        /// cmd with one small data class.
        /// </summary>
        public class BukalapakPingRoomServer
        {
            public string cmd { get; set; }
            public BukalapakPingRoomServerData data { get; set; }
        }

        public class BukalapakPingRoomServerData
        {
            /// <summary>
            /// Non-nullable long, so a missing key reads as 0 and a JSON null fails to read.
            /// </summary>
            public long last_rm_sv_ts { get; set; }
        }

        /// <summary>
        /// Same envelope pattern, but its data also carries a key string alongside the long
        /// last_value_sv_ts.
        /// </summary>
        public class BukalapakPingValueServer
        {
            public string cmd { get; set; }
            public BukalapakPingValueServerData data { get; set; }
        }

        public class BukalapakPingValueServerData
        {
            public string key { get; set; }
            public long last_value_sv_ts { get; set; }
        }

        /// <summary>
        /// Envelope whose data holds only last_acksv as a long.
        /// </summary>
        public class BukalapakPingServer
        {
            public string cmd { get; set; }
            public BukalapakPingServerData data { get; set; }
        }

        public class BukalapakPingServerData
        {
            public long last_acksv { get; set; }
        }

        /// <summary>
        /// Envelope whose data holds only last_ol_sv_ts as a long.
        /// </summary>
        public class BukalapakPingOnlineServer
        {
            public string cmd { get; set; }
            public BukalapakPingOnlineServerData data { get; set; }
        }

        public class BukalapakPingOnlineServerData
        {
            public long last_ol_sv_ts { get; set; }
        }

        /// <summary>
        /// Pairs the id_akun string with one BukalapakSessionData, so one instance carries a single
        /// session together with its cookies.
        /// </summary>
        public class saveSession
        {
            public string id_akun { get; set; }
            public BukalapakSessionData listsSession { get; set; }

        }

        /// <summary>
        /// Every state timestamp is kept as a string, so no date parsing takes place and any
        /// format, or a JSON null, reads without error. The ? marks on paid_at, accepted_at and
        /// received_at only annotate nullability; they do not change how the values are read.
        /// </summary>
        public class InvStateChangedAt
        {
            public string pending_at { get; set; }
            public string? paid_at { get; set; }
            public string? accepted_at { get; set; }
            public string rejected_at { get; set; }
            public string refunded_at { get; set; }
            public string remitted_at { get; set; }
            public string cancelled_at { get; set; }
            public string delivered_at { get; set; }
            public string? received_at { get; set; }
            public string expired_at { get; set; }
            public string refund_at { get; set; }
            public string refund_by_accept_at { get; set; }
            public string remit_at { get; set; }
            public string refund_confirm_invalid_at { get; set; }
        }

        /// <summary>
        /// Item detail with price and discount as longs, plus nested product, store and image data.
        /// The nested InvProduct keeps its own price as a string, so the two prices have different
        /// types.
        /// </summary>
        public class InvStuff
        {
            public string reference_type { get; set; }
            public long id { get; set; }
            public InvProduct product { get; set; }
            public InvStore store { get; set; }
            public long price { get; set; }
            public InvImage image { get; set; }
            public string variant_name { get; set; }
            public string sku_name { get; set; }
            public long discount { get; set; }
        }

        /// <summary>
        /// Invoice product. price is a string, unlike the long prices on InvStuff and InvItem,
        /// while weight is a long. assurance is object, so any JSON value is accepted for it.
        /// </summary>
        public class InvProduct
        {
            public string id { get; set; }
            public string price { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public string condition { get; set; }
            public long weight { get; set; }
            public string url { get; set; }
            public InvShipping shipping { get; set; }
            public object assurance { get; set; }
        }

        /// <summary>
        /// free_shipping_coverage is a list of object, so its elements are taken as they come, with
        /// no fixed element shape.
        /// </summary>
        public class InvShipping
        {
            public bool force_insurance { get; set; }
            public List<object> free_shipping_coverage { get; set; }
        }

        /// <summary>
        /// Store as nested in InvStuff, with the city inside address. InvStore2, used by InvDatum,
        /// has city as a flat field instead, so code that reads the city must know which of the two
        /// it holds.
        /// </summary>
        public class InvStore
        {
            public long id { get; set; }
            public string name { get; set; }
            public string term_and_condition { get; set; }
            public string term_and_condition_updated_at { get; set; }
            public InvAddress address { get; set; }
        }

        public class InvAddress
        {
            public string city { get; set; }
        }

        /// <summary>
        /// Two parallel URL lists. Nothing here makes large_urls and small_urls the same length.
        /// </summary>
        public class InvImage
        {
            public List<string> large_urls { get; set; }
            public List<string> small_urls { get; set; }
        }

        public class InvCategory
        {
            public string name { get; set; }
        }

        /// <summary>
        /// Buyer summary with a long id. phone is a plain string.
        /// </summary>
        public class InvBuyer
        {
            public long id { get; set; }
            public string name { get; set; }
            public string avatar { get; set; }
            public string phone { get; set; }
        }

        /// <summary>
        /// Store summary used directly on InvDatum, with brand, official and super_seller flags and
        /// a flat city field.
        /// </summary>
        public class InvStore2
        {
            public long id { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public string avatar { get; set; }
            public bool brand { get; set; }
            public bool official { get; set; }
            public bool super_seller { get; set; }
            public string city { get; set; }
        }

        /// <summary>
        /// Buyer-side amounts, all as longs. No total is computed here; total, payment_amount,
        /// coded_amount and refund_amount are read as sent, with their parts under details.
        /// </summary>
        public class InvBuyer2
        {
            public long total { get; set; }
            public long payment_amount { get; set; }
            public long coded_amount { get; set; }
            public long refund_amount { get; set; }
            public InvDetails details { get; set; }
        }

        /// <summary>
        /// Every field is a non-nullable long, so any insurance key that arrives as a JSON array or
        /// null fails to read. InvDetails3 keeps the same keys but declares the insurance amounts
        /// as lists.
        /// </summary>
        public class InvDetails
        {
            public long item { get; set; }
            public long delivery { get; set; }
            public long insurance { get; set; }
            public long axinan_insurance_amount { get; set; }
            public long gadget_insurance_amount { get; set; }
            public long goods_insurance_amount { get; set; }
            public long cosmetic_insurance_amount { get; set; }
            public long fmcg_insurance_amount { get; set; }
            public long return_insurance_amount { get; set; }
            public long gamers_insurance_amount { get; set; }
            public long administration { get; set; }
            public long tipping_amount { get; set; }
            public long negotiation { get; set; }
            public long vat { get; set; }
            public long flash_deal_discount { get; set; }
            public long priority_buyer { get; set; }
            public long voucher_discount { get; set; }
            public long retarget_discount_amount { get; set; }
            public long shipping_fee_discount_amount { get; set; }
        }

        /// <summary>
        /// Seller-side amounts: total and gross_remit_amount, with their parts in InvDetails2.
        /// </summary>
        public class InvSeller
        {
            public long total { get; set; }
            public long gross_remit_amount { get; set; }
            public InvDetails2 details { get; set; }
        }

        /// <summary>
        /// Seller breakdown. The three reduction lists hold object, so their entries keep no fixed
        /// shape.
        /// </summary>
        public class InvDetails2
        {
            public long items { get; set; }
            public long delivery { get; set; }
            public long insurance { get; set; }
            public List<object> shipping_reductions { get; set; }
            public List<object> reductions { get; set; }
            public List<object> super_seller { get; set; }
        }

        /// <summary>
        /// Delivery record. id, booking, shipping_receipt_state and several other fields are
        /// declared as object, so they take any JSON value, including null, without failing.
        /// </summary>
        public class InvDelivery
        {
            public object id { get; set; }
            public InvConsignee consignee { get; set; }
            public string requested_carrier { get; set; }
            public string tracking_number { get; set; }
            public string carrier { get; set; }
            public bool white_label_courier { get; set; }
            public bool force_awb { get; set; }
            public object booking { get; set; }
            public List<object> history { get; set; }
            public object shipping_receipt_state { get; set; }
            public bool force_find_driver { get; set; }
            public bool allow_different_courier { get; set; }
            public bool allow_manual_receipt_voucher { get; set; }
            public long manual_switch_fee { get; set; }
            public bool allow_redeliver { get; set; }
            public InvPickupTime pickup_time { get; set; }
            public bool force_awb_voucher { get; set; }
            public string estimated_received_at { get; set; }
            public object estimated_shipment_duration { get; set; }
            public object convenience_store { get; set; }
            public object available_shipping_service { get; set; }
            public string buyer_logistic_choice { get; set; }
            public object seller_logistic_choice { get; set; }
            public object receipt_validity { get; set; }
        }

        /// <summary>
        /// Recipient address with latitude and longitude as non-nullable doubles. A JSON null in
        /// either fails to read, and a missing value stays 0.
        /// </summary>
        public class InvConsignee
        {
            public string name { get; set; }
            public string phone { get; set; }
            public string country { get; set; }
            public string province { get; set; }
            public string city { get; set; }
            public string district { get; set; }
            public string address { get; set; }
            public string postal_code { get; set; }
            public double longitude { get; set; }
            public double latitude { get; set; }
        }

        /// <summary>
        /// Pickup window held as two strings, with no date parsing.
        /// </summary>
        public class InvPickupTime
        {
            public string from { get; set; }
            public string to { get; set; }
        }

        public class InvDropship
        {
            public string note { get; set; }
        }

        /// <summary>
        /// Only the optional admin_notes string is read here; other keys under options are ignored.
        /// </summary>
        public class InvOptions
        {
            public string? admin_notes { get; set; }
        }

        public class InvPromotion
        {
            public bool promoted_push { get; set; }
            public bool push { get; set; }
            public bool voucher { get; set; }
        }

        /// <summary>
        /// A type string paired with a long value; the unit is not fixed here.
        /// </summary>
        public class InvSla
        {
            public string type { get; set; }
            public long value { get; set; }
        }

        /// <summary>
        /// Central invoice record shared by the buyer and seller responses. It exposes the product
        /// both directly and per line in items, with money under amount and delivery details under
        /// delivery. Non-nullable longs and bools such as id, invoice_id, total_price and
        /// actionable fail on JSON null and stay 0 or false when missing.
        /// </summary>
        public class InvDatum
        {
            public long id { get; set; }
            public string type { get; set; }
            public long invoice_id { get; set; }
            public string transaction_id { get; set; }
            public string state { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
            public InvStateChangedAt state_changed_at { get; set; }
            public InvStateChangedBy state_changed_by { get; set; }
            public bool actionable { get; set; }
            public string created_on { get; set; }
            public List<InvItem> items { get; set; }
            public long total_price { get; set; }
            public InvCategory category { get; set; }
            public long flash_deal_discount { get; set; }
            public InvProduct product { get; set; }
            public InvBuyer buyer { get; set; }
            public InvStore2 store { get; set; }
            public InvAmount amount { get; set; }
            public List<object> cashback { get; set; }
            public InvDelivery delivery { get; set; }
            public InvDropship dropship { get; set; }
            public object feedback { get; set; }
            public InvOptions options { get; set; }
            public bool on_hold { get; set; }
            public bool deal { get; set; }
            public object claim_id { get; set; }
            public InvPromotion promotion { get; set; }
            public InvSla sla { get; set; }
            public object last_prlonged_at { get; set; }
            public object virtual_transaction_serial_number { get; set; }
            public bool can_claim_assurance { get; set; }
            public string payment_method { get; set; }
            public object merchant_return_insurance_id { get; set; }
            public bool digital_goods_transaction { get; set; }
            public object gamers_insurance_id { get; set; }
            public bool pending_refund_circuit_breaker { get; set; }
        }

        /// <summary>
        /// cancelled_by is object, so whatever value arrives, or null, is kept as it is.
        /// </summary>
        public class InvStateChangedBy
        {
            public object cancelled_by { get; set; }
        }

        /// <summary>
        /// One invoice line. price, quantity and total_price are read as separate longs; nothing
        /// here derives total_price from price times quantity, so for example price 5000 and
        /// quantity 3 only give 15000 if that is what the JSON sends.
        /// </summary>
        public class InvItem
        {
            public long id { get; set; }
            public string name { get; set; }
            public long price { get; set; }
            public long quantity { get; set; }
            public long agent_commission { get; set; }
            public InvStuff stuff { get; set; }
            public long total_price { get; set; }
            public InvCategory category { get; set; }
            public long flash_deal_discount { get; set; }
            public InvProduct product { get; set; }
        }

        /// <summary>
        /// Splits the amounts into buyer and seller views, each with its own details class.
        /// </summary>
        public class InvAmount
        {
            public InvBuyer2 buyer { get; set; }
            public InvSeller seller { get; set; }
        }

        /// <summary>
        /// Same keys as InvDetails, but the seven per-product insurance amounts are
        /// List&lt;object&gt;. JSON that sends those keys as arrays reads here, while InvDetails
        /// would fail on them.
        /// </summary>
        public class InvDetails3
        {
            public long item { get; set; }
            public long delivery { get; set; }
            public long insurance { get; set; }
            public List<object> axinan_insurance_amount { get; set; }
            public List<object> gadget_insurance_amount { get; set; }
            public List<object> goods_insurance_amount { get; set; }
            public List<object> cosmetic_insurance_amount { get; set; }
            public List<object> fmcg_insurance_amount { get; set; }
            public List<object> return_insurance_amount { get; set; }
            public List<object> gamers_insurance_amount { get; set; }
            public long administration { get; set; }
            public long tipping_amount { get; set; }
            public long negotiation { get; set; }
            public long vat { get; set; }
            public long flash_deal_discount { get; set; }
            public long priority_buyer { get; set; }
            public long voucher_discount { get; set; }
            public long retarget_discount_amount { get; set; }
            public long shipping_fee_discount_amount { get; set; }
        }

        /// <summary>
        /// Same fields and types as InvDelivery, as a separate class.
        /// </summary>
        public class InvDelivery2
        {
            public object id { get; set; }
            public InvConsignee consignee { get; set; }
            public string requested_carrier { get; set; }
            public string tracking_number { get; set; }
            public string carrier { get; set; }
            public bool white_label_courier { get; set; }
            public bool force_awb { get; set; }
            public object booking { get; set; }
            public List<object> history { get; set; }
            public object shipping_receipt_state { get; set; }
            public bool force_find_driver { get; set; }
            public bool allow_different_courier { get; set; }
            public bool allow_manual_receipt_voucher { get; set; }
            public long manual_switch_fee { get; set; }
            public bool allow_redeliver { get; set; }
            public InvPickupTime pickup_time { get; set; }
            public bool force_awb_voucher { get; set; }
            public string estimated_received_at { get; set; }
            public object estimated_shipment_duration { get; set; }
            public object convenience_store { get; set; }
            public object available_shipping_service { get; set; }
            public string buyer_logistic_choice { get; set; }
            public object seller_logistic_choice { get; set; }
            public object receipt_validity { get; set; }
        }

        /// <summary>
        /// Same fields and types as InvDetails2.
        /// </summary>
        public class InvDetails4
        {
            public long items { get; set; }
            public long delivery { get; set; }
            public long insurance { get; set; }
            public List<object> shipping_reductions { get; set; }
            public List<object> reductions { get; set; }
            public List<object> super_seller { get; set; }
        }

        /// <summary>
        /// Same fields and types as InvDelivery.
        /// </summary>
        public class InvDelivery3
        {
            public object id { get; set; }
            public InvConsignee consignee { get; set; }
            public string requested_carrier { get; set; }
            public string tracking_number { get; set; }
            public string carrier { get; set; }
            public bool white_label_courier { get; set; }
            public bool force_awb { get; set; }
            public object booking { get; set; }
            public List<object> history { get; set; }
            public object shipping_receipt_state { get; set; }
            public bool force_find_driver { get; set; }
            public bool allow_different_courier { get; set; }
            public bool allow_manual_receipt_voucher { get; set; }
            public long manual_switch_fee { get; set; }
            public bool allow_redeliver { get; set; }
            public InvPickupTime pickup_time { get; set; }
            public bool force_awb_voucher { get; set; }
            public string estimated_received_at { get; set; }
            public object estimated_shipment_duration { get; set; }
            public object convenience_store { get; set; }
            public object available_shipping_service { get; set; }
            public string buyer_logistic_choice { get; set; }
            public object seller_logistic_choice { get; set; }
            public object receipt_validity { get; set; }
        }

        /// <summary>
        /// Response whose data is a list of InvDatum. A response with a single object under data
        /// cannot be read into this class.
        /// </summary>
        public class InvoicePembeli
        {
            public List<InvDatum> data { get; set; }
            public InvMeta meta { get; set; }
        }

        /// <summary>
        /// Same envelope as InvoicePembeli, but data is a single InvDatum, so a response carrying
        /// an array under data cannot be read into this class.
        /// </summary>
        public class InvoicePenjual
        {
            public InvDatum data { get; set; }
            public InvMeta meta { get; set; }
        }

        /// <summary>
        /// Paging counts as longs. Nothing here checks offset and limit against total.
        /// </summary>
        public class InvMeta
        {
            public long total { get; set; }
            public long http_status { get; set; }
            public long limit { get; set; }
            public long offset { get; set; }
        }

        /// <summary>
        /// Category with an int id and a structure list of names.
        /// </summary>
        public class PrdCategory
        {
            public int id { get; set; }
            public string name { get; set; }
            public List<string> structure { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Same large and small URL list pair as InvImage, kept separately for product listings.
        /// </summary>
        public class PrdImages
        {
            public List<string> large_urls { get; set; }
            public List<string> small_urls { get; set; }
        }

        /// <summary>
        /// average_rate and user_count are ints, so the rating is held as a whole number.
        /// </summary>
        public class PrdRating
        {
            public int average_rate { get; set; }
            public int user_count { get; set; }
        }

        public class PrdAddress
        {
            public string city { get; set; }
            public string province { get; set; }
        }

        public class PrdClosing
        {
            public bool closed { get; set; }
        }

        public class PrdHeaderImage
        {
            public string url { get; set; }
        }

        /// <summary>
        /// last_appear_at is a nullable string here, while GetNameInactivity declares it as a
        /// non-nullable DateTime, so a null value reads here but fails there.
        /// </summary>
        public class PrdInactivity
        {
            public bool inactive { get; set; }
            public string? last_appear_at { get; set; }
        }

        public class PrdLevel
        {
            public string image_url { get; set; }
            public string name { get; set; }
        }

        public class PrdRejection
        {
            public int recent_transactions { get; set; }
            public int rejected { get; set; }
        }

        public class PrdReviews
        {
            public int negative { get; set; }
            public int positive { get; set; }
        }

        public class PrdSla
        {
            public string type { get; set; }
            public int value { get; set; }
        }

        /// <summary>
        /// Store data inside a product listing. last_order_schedule is a Dictionary&lt;string,
        /// object&gt;, so every key in that object is kept, whereas GetNameStore maps the same key
        /// to an empty class and discards its contents.
        /// </summary>
        public class PrdStore
        {
            public PrdAddress address { get; set; }
            public string alert { get; set; }
            public string avatar_url { get; set; }
            public bool brand_seller { get; set; }
            public List<string> carriers { get; set; }
            public PrdClosing closing { get; set; }
            public string delivery_time { get; set; }
            public string description { get; set; }
            public string? first_upload_product_at { get; set; }
            public bool flagship { get; set; }
            public List<object> groups { get; set; }
            public PrdHeaderImage header_image { get; set; }
            public int id { get; set; }
            public PrdInactivity inactivity { get; set; }
            /// <summary>
            /// Dictionary values are object, so each entry keeps whatever JSON value it held.
            /// </summary>
            public Dictionary<string, object> last_order_schedule { get; set; }
            public PrdLevel level { get; set; }
            public string name { get; set; }
            public string premium_level { get; set; }
            public bool premium_top_seller { get; set; }
            public PrdRejection rejection { get; set; }
            public PrdReviews reviews { get; set; }
            public PrdSla sla { get; set; }
            public int subscriber_amount { get; set; }
            public string? term_and_condition { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Deal prices and percentage are ints, and the dates stay as strings.
        /// </summary>
        public class PrdDeal
        {
            public string applied_date { get; set; }
            public int discount_price { get; set; }
            public string expired_date { get; set; }
            public int original_price { get; set; }
            public int percentage { get; set; }
        }



        public class PrdSpecs
        {
            public List<string>? halal { get; set; }
        }

        public class PrdWarranty
        {
            public bool cheapest { get; set; }
        }

        /// <summary>
        /// Full product listing entry. price, original_price, stock and weight are ints, so a value
        /// above 2,147,483,647 cannot be read. Many list fields hold object and keep their elements
        /// untyped.
        /// </summary>
        public class PrdProduct
        {
            public bool active { get; set; }
            public bool assurance { get; set; }
            public List<object> available_countries { get; set; }
            public PrdCategory category { get; set; }
            public string condition { get; set; }
            public List<object> couriers { get; set; }
            public string created_at { get; set; }
            public PrdDeal deal { get; set; }
            public object default_catalog { get; set; }
            public string description { get; set; }
            public bool digital_product { get; set; }
            public int discount_percentage { get; set; }
            public object discount_subsidy { get; set; }
            public List<object> dynamic_tags { get; set; }
            public bool for_sale { get; set; }
            public string id { get; set; }
            public PrdImages images { get; set; }
            public bool imported { get; set; }
            public List<object> installments { get; set; }
            public List<object> international_couriers { get; set; }
            public int max_quantity { get; set; }
            public bool merchant_return_insurance { get; set; }
            public int min_quantity { get; set; }
            public string name { get; set; }
            public int original_price { get; set; }
            public int price { get; set; }
            public List<object> product_sin { get; set; }
            public PrdRating rating { get; set; }
            public string relisted_at { get; set; }
            public bool rush_delivery { get; set; }
            /// <summary>
            /// shipping is a string-keyed dictionary of object, so its keys are kept without a
            /// fixed class.
            /// </summary>
            public Dictionary<string, object> shipping { get; set; }
            public int sku_id { get; set; }
            public PrdSla sla { get; set; }
            public int special_campaign_id { get; set; }
            public PrdSpecs specs { get; set; }
            public string state { get; set; }
            public List<object> state_description { get; set; }
            /// <summary>
            /// Every value in stats must be an integer that fits in an int; a string, fractional or
            /// null value there fails to read.
            /// </summary>
            public Dictionary<string, int> stats { get; set; }
            public int stock { get; set; }
            public PrdStore store { get; set; }
            public List<object> tag_pages { get; set; }
            public string updated_at { get; set; }
            public string url { get; set; }
            public string video_url { get; set; }
            public PrdWarranty warranty { get; set; }
            public int weight { get; set; }
            public List<object> wholesales { get; set; }
            public bool without_shipping { get; set; }
        }

        /// <summary>
        /// Listing paging and sort details. page, size and total are ints; sort, order and strategy
        /// are strings.
        /// </summary>
        public class PrdMeta
        {
            public int http_status { get; set; }
            public string identifier { get; set; }
            public string order { get; set; }
            public int page { get; set; }
            public int size { get; set; }
            public string sort { get; set; }
            public string strategy { get; set; }
            public int total { get; set; }
        }

        /// <summary>
        /// Response envelope: a list of products plus paging metadata.
        /// </summary>
        public class PrdProduk
        {
            public List<PrdProduct> data { get; set; }
            public PrdMeta meta { get; set; }
        }

        public class GetNameAddress
        {
            public string city { get; set; }
            public string province { get; set; }
        }

        public class GetNameAvatar
        {
            public string url { get; set; }
        }

        /// <summary>
        /// last_appear_at is a non-nullable DateTime, so a JSON null fails to read and a missing
        /// value becomes DateTime.MinValue.
        /// </summary>
        public class GetNameInactivity
        {
            public bool inactive { get; set; }
            public DateTime last_appear_at { get; set; }
        }

        /// <summary>
        /// freezed_until is object, so it accepts null, text or a number.
        /// </summary>
        public class GetNameUnfreezing
        {
            public int counter { get; set; }
            public bool eligible { get; set; }
            public string freeze_category { get; set; }
            public object freezed_until { get; set; }
            public bool frozen { get; set; }
            public bool permanent_frozen { get; set; }
        }

        /// <summary>
        /// User profile used both as a store's owner and as each entry of GetNameData.users.
        /// joined_at and last_login_at are non-nullable DateTime values, so a null in either fails
        /// to read.
        /// </summary>
        public class GetNameOwner
        {
            public GetNameAddress address { get; set; }
            public int agent_id { get; set; }
            public GetNameAvatar avatar { get; set; }
            public int id { get; set; }
            public DateTime joined_at { get; set; }
            public DateTime last_login_at { get; set; }
            public string? name { get; set; }
            public object? o2o_agent { get; set; }
            public bool official { get; set; }
            public bool registered { get; set; }
            public bool top_user { get; set; }
            public GetNameUnfreezing unfreezing { get; set; }
            public string username { get; set; }
            public bool verified { get; set; }
        }

        public class GetNameHeaderImage
        {
            public string url { get; set; }
        }

        public class GetNameClosing
        {
            public bool closed { get; set; }
        }

        public class GetNameLevel
        {
            public string image_url { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Has no properties, so under Newtonsoft's default handling of unknown members every key
        /// in the incoming object is skipped, and writing it back produces {}.
        /// </summary>
        public class GetNameLastOrderSchedule
        {
        }

        public class GetNameReview
        {
            public int negative { get; set; }
            public int positive { get; set; }
        }

        public class GetNameSla
        {
            public string type { get; set; }
            public int value { get; set; }
        }

        public class GetNameRejection
        {
            public int recent_transactions { get; set; }
            public int rejected { get; set; }
        }

        /// <summary>
        /// Mirrors PrdStore with an owner added. first_upload_product_at is a nullable DateTime, so
        /// a missing or null upload time reads as null.
        /// </summary>
        public class GetNameStore
        {
            public GetNameAddress address { get; set; }
            public string? alert { get; set; }
            public string avatar_url { get; set; }
            public bool brand_seller { get; set; }
            public List<string> carriers { get; set; }
            public GetNameClosing closing { get; set; }
            public string delivery_time { get; set; }
            public string description { get; set; }
            public DateTime? first_upload_product_at { get; set; }
            public bool flagship { get; set; }
            public List<object> groups { get; set; }
            public GetNameHeaderImage header_image { get; set; }
            public int id { get; set; }
            public GetNameInactivity inactivity { get; set; }
            public GetNameLastOrderSchedule last_order_schedule { get; set; }
            public GetNameLevel level { get; set; }
            public string name { get; set; }
            public GetNameOwner owner { get; set; }
            public string premium_level { get; set; }
            public bool premium_top_seller { get; set; }
            public GetNameRejection rejection { get; set; }
            public GetNameReview reviews { get; set; }
            public GetNameSla sla { get; set; }
            public int subscriber_amount { get; set; }
            public string term_and_condition { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// products is a nullable list of object, so product entries here keep no fixed shape.
        /// </summary>
        public class GetNameType
        {
            public List<object>? products { get; set; }
            public string reference_type { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// One chat message in a conversation. id is a non-nullable long, sent_at stays a string,
        /// and first_deliver is bool?, so it can be true, false or null when the key is missing.
        /// </summary>
        public class GetNameMessage
        {
            public string? client_time { get; set; }
            public string content { get; set; }
            public bool? first_deliver { get; set; }
            public long id { get; set; }
            public string partner { get; set; }
            public string sender { get; set; }
            public string sent_at { get; set; }
            public List<GetNameType> types { get; set; }
        }

        /// <summary>
        /// Conversation page: the messages plus the stores and users that appear in them, together
        /// with three long read and delivery markers that are stored exactly as received.
        /// </summary>
        public class GetNameData
        {
            public bool blocked { get; set; }
            public long last_delivered_message_time_to_partner { get; set; }
            public long last_read_message_time_by_partner { get; set; }
            public long last_read_message_time_by_user { get; set; }
            public List<GetNameMessage> messages { get; set; }
            public List<GetNameStore> stores { get; set; }
            public List<GetNameOwner> users { get; set; }
        }

        public class GetNameMeta
        {
            public int http_status { get; set; }
            public int limit { get; set; }
            public int offset { get; set; }
            public int total { get; set; }
        }

        /// <summary>
        /// Response envelope pairing GetNameData with its paging meta.
        /// </summary>
        public class GetName
        {
            public GetNameData data { get; set; }
            public GetNameMeta meta { get; set; }
        }


        /// <summary>
        /// Profile of the current user. banks and favorite_payment_types are object arrays, so
        /// their elements have no fixed shape. address is nullable, so a user without an address
        /// reads as null there.
        /// </summary>
        public class cUserData
        {
            public int id { get; set; }
            public string username { get; set; }
            public int agent_id { get; set; }
            public object? o2o_agent { get; set; }
            public string? name { get; set; }
            public bool registered { get; set; }
            public bool official { get; set; }
            public bool verified { get; set; }
            public cUserAvatar avatar { get; set; }
            /// <summary>
            /// Non-nullable DateTime, so a JSON null here fails to read.
            /// </summary>
            public DateTime joined_at { get; set; }
            public DateTime last_login_at { get; set; }
            public cUserAddress? address { get; set; }
            public cUserUnfreezing unfreezing { get; set; }
            public bool top_user { get; set; }
            public string email { get; set; }
            public string gender { get; set; }
            public string? birth_date { get; set; }
            public bool confirmed { get; set; }
            public string phone { get; set; }
            public bool phone_confirmed { get; set; }
            public string tfa_status { get; set; }
            public string? bullion_auto_investment_status { get; set; }
            public string role { get; set; }
            public object[] banks { get; set; }
            public object[] favorite_payment_types { get; set; }
            public string wallet_state { get; set; }
            public object? priority_buyer_package_type { get; set; }
            public bool blacklisted_promo { get; set; }
            public string? last_otp { get; set; }
        }

        public class cUserMeta
        {
            public int http_status { get; set; }
        }

        /// <summary>
        /// Response envelope for the current user.
        /// </summary>
        public class cUser
        {
            public cUserData data { get; set; }
            public cUserMeta meta { get; set; }
        }

        /// <summary>
        /// id is int?, so an avatar with a null id reads without error.
        /// </summary>
        public class cUserAvatar
        {
            public int? id { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// latitude and longitude are non-nullable doubles, so a JSON null in either fails to read
        /// and a missing value stays 0.
        /// </summary>
        public class cUserAddress
        {
            public string province { get; set; }
            public string city { get; set; }
            public string? district { get; set; }
            public string? address { get; set; }
            public string postal_code { get; set; }
            public double latitude { get; set; }
            public double longitude { get; set; }
        }
        /// <summary>
        /// Same fields as GetNameUnfreezing in a different order. Property order does not affect
        /// how JSON keys are matched.
        /// </summary>
        public class cUserUnfreezing
        {
            public int counter { get; set; }
            public bool eligible { get; set; }
            public object? freezed_until { get; set; }
            public bool permanent_frozen { get; set; }
            public bool frozen { get; set; }
            public string freeze_category { get; set; }
        }
    }
}
