/*
 * Holds the program's connection, market and report-address settings as one object, serialised
 * under the ZalsazoSettings root and shown through attribute-driven property display. The
 * connection string, schema and file path are read from GlobalSettings on every access rather than
 * stored. The writable properties keep their initialiser values until they are loaded or edited.
 * Default selects an entry of Markets, and CheckDefault pulls it back into that array's range.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs
{
  /// <summary>
  /// Settings serialized under the ZalsazoSettings root; read-only members come from GlobalSettings
  /// and only reflect the current market and file.
  /// </summary>
  [XmlRoot("ZalsazoSettings")]
  public class LoginSettings
  {
    /// <summary>
    /// XmlSerializer writes only public members that can be both read and set, so this getter-only
    /// value is not persisted and always mirrors GlobalSettings.ConString.
    /// </summary>
    [DisplayName("Строка подключения")]
    [Category("База данных")]
    [XmlElement]
    [ReadOnly(true)]
    public string ConStr {
      get
      {
        return GlobalSettings.ConString;
      }
    }

    [DisplayName("Имя схемы")]
    [Category("База данных")]
    [Description("Схема в бд соответсвующая выбранному рынку")]
    [XmlElement]
    [ReadOnly(true)]
    public string ShemaName
    {
      get
      {
        // Follows whichever market GlobalSettings currently holds, so it changes with the market
        // without any write here.
        return GlobalSettings.Market.Schema;
      }
    }

    /// <summary>
    /// Writable and persisted, unlike ShemaName, so it keeps whatever value was last loaded or
    /// edited, starting from the initialiser.
    /// </summary>
    [DisplayName("Схема Администратора")]
    [Category("База данных")]
    [XmlElement]
    public string AdminSchema { get; set; } = "admindb";

    [DisplayName("Таймаут")]
    [Category("База данных")]
    [Description("Максимальное время на выполнение запросов к БД")]
    [XmlElement]
    public int ConnectionTimeout { get; set; } = 300000;


    [DisplayName("Файл")]
    [Category("Конфигурация")]
    [Description("Путь к конфигурационному файлу")]
    [XmlIgnore]
    [ReadOnly(true)]
    [XmlElement]
    public string LoadPath
    {
        get
        {
            return GlobalSettings.DataFileFull;
        }
    }


    /// <summary>
    /// Index into Markets. It is hidden from the property grid and kept in range only when
    /// CheckDefault is called.
    /// </summary>
    [Browsable(false)]
    [XmlElement]
    public int Default { get; set; } = 0;

    /// <summary>
    /// Read-only in the property grid, but still settable from code and from loaded XML.
    /// </summary>
    [DisplayName("Имя пользователя")]
    [Category("База данных")]
    [Description("Имя пользователя для подключения к БД")]
    [ReadOnly(true)]
    [XmlElement]
    public string LastUser { get; set; } = "c4t_br";



    [DisplayName("Источник")]
    [Category("Конфигурация")]
    [Description("Определяет способ загрузки конфигурационного файла (FRC/XML) из локального файла или базы данных ")]
    [XmlElement]
    public LoadMethodEnum LoadMethod { get; set; } = LoadMethodEnum.BD;

    /// <summary>
    /// Resets Default to 0 when it is outside the range. Default equal to Markets.Length is
    /// also reset, so a value of 4 with four markets becomes 0.
    /// </summary>
    public void CheckDefault()
    {
      if (Default < 0 || Default >= Markets.Length) Default = 0;
    }

    /// <summary>
    /// Values start at 1, so no member is named for 0, which is the value an unset field of this
    /// type would take. LoadMethod avoids that by starting at BD.
    /// </summary>
    public enum LoadMethodEnum
    {
      [Description("Локально")]
      LocalFile = 1,
      [Description("Из базы данных")]
      BD = 2
    };

    // Добавление новой схемы, добавить сюда
    public Market[] Markets = new Market[]{
            new Market("c4tbr_cl","Брокерский шлюз","C4TBR"),
            new Market("safranfo_cl","Срочный рынок", "FO"),
            new Market("safrancur_cl","Валютный рынок", "CUR"),
            new Market("safraneq_cl","Фондовый рынок", "EQ")};

    /// <summary>
    /// These report strings each begin with '&amp;' and carry only query parameters, so none of
    /// them is a complete address by itself.
    /// </summary>
    [Category("Сервисные запросы")]
    [XmlElement]
    public string NonStandardDealUrl { get; set; } = "&desformat=PDF&report=NON_STANDART_DEAL.rdf&userid=safraneq%2FPASSWORD_PLACEHOLDER@%28DESCRIPTION%3D%28ADDRESS_LIST%3D%28ADDRESS%3D%28PROTOCOL%3DTCP%29%28HOST%3D203.0.113.10%29%28PORT%3D1522%29%29%29%28CONNECT_DATA%3D%28SERVICE_NAME%3DPELVONO%29%29%29&destype=cache";

    [Category("Сервисные запросы")]
    [XmlElement]
    public string NonStandardQueryUrl { get; set; } = "&desformat=PDF&report=QUERY_NON_STANDART.rdf&userid=safraneq%2FPASSWORD_PLACEHOLDER@%28DESCRIPTION%3D%28ADDRESS_LIST%3D%28ADDRESS%3D%28PROTOCOL%3DTCP%29%28HOST%3D203.0.113.10%29%28PORT%3D1522%29%29%29%28CONNECT_DATA%3D%28SERVICE_NAME%3DPELVONO%29%29%29&destype=cache";

    [Category("Сервисные запросы")]
    [XmlElement]
    public string NonStandardReportUrl { get; set; } = "&desformat=PDF&report=REPORT_NON_STANDART.rdf&userid=safraneq%2FPASSWORD_PLACEHOLDER@%28DESCRIPTION%3D%28ADDRESS_LIST%3D%28ADDRESS%3D%28PROTOCOL%3DTCP%29%28HOST%3D203.0.113.10%29%28PORT%3D1522%29%29%29%28CONNECT_DATA%3D%28SERVICE_NAME%3DPELVONO%29%29%29&destype=cache";

    [Category("Сервисные запросы")]
    [XmlElement]
    public string ReportSecStopUrl { get; set; } = "&desformat=PDF&report=STOP_DEALS_ONE_STOCK.rdf&userid=safraneq%2FPASSWORD_PLACEHOLDER@%28DESCRIPTION%3D%28ADDRESS_LIST%3D%28ADDRESS%3D%28PROTOCOL%3DTCP%29%28HOST%3D203.0.113.10%29%28PORT%3D1522%29%29%29%28CONNECT_DATA%3D%28SERVICE_NAME%3DPELVONO%29%29%29&destype=cache";

    [Category("Сервисные запросы")]
    [XmlElement]
    public string ReportSendUrl { get; set; } = "http://203.0.113.11:7779/reports/rwservlet?ISPOLNITEL=";

    /// <summary>
    /// This is a public field, not a property. XmlSerializer still writes it, but property grids
    /// list only properties, so it does not appear there with the other report strings.
    /// </summary>
    [Category("Сервисные запросы")]
    [XmlElement]
    public string ReportStopFormatUrl = "&desformat=PDF&report=NOTESTOP.rdf&userid=safraneq%2FPASSWORD_PLACEHOLDER@%28DESCRIPTION%3D%28ADDRESS_LIST%3D%28ADDRESS%3D%28PROTOCOL%3DTCP%29%28HOST%3D203.0.113.10%29%28PORT%3D1522%29%29%29%28CONNECT_DATA%3D%28SERVICE_NAME%3DPELVONO%29%29%29&destype=cache";

    [Category("Сервисные запросы")]
    [XmlElement]
    public string RequestSendUrl { get; set; } = "http://appserver.example:7777/safranadmin/ShowForm.do";

    [Category("Сервисные запросы")]
    [XmlElement]
    public string LoginSendUrl { get; set; } = "http://appserver.example:7777/safranadmin/connect2db.noform.do";

    [Category("Сервисные запросы")]
    [XmlElement]
    public string LoginUrl { get; set; } = "http://appserver.example:7777/safranadmin/Login2AdminDB.do";

  }
}
