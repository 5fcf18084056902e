using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs.Editors
{
	public class ReportExcelModify : Form
	{
		private DataTable _dt;
		private string _initString;
		private string[] _workData;
		int _initIndex;
		int _lastIndex;

		#region форматы исходных заданий наборов параметров Excel-отчетов

		/// <summary>
		/// Each entry holds a set number, its parameter names, and default value expressions at the
		/// same positions as the names. The entry at position 0 is the empty choice and has no
		/// names.
		/// </summary>
		private static ReportConfigData[] _repdatalistEq =
		{
			new ReportConfigData("", null, null),
			new ReportConfigData("1",    //БУМАГА; [1];[ОТКЛОНЕНИЕ ОТ ПОСЛЕДНЕЙ СДЕЛКИ]; [ОТНОШЕНИЕ ЗАЯВОК К СДЕЛКАМ MIN TYPE TRADES]; [ДЛИНА ЦЕПОЧКИ]; [% АССОЦИАТИВ]; [НП А: MIN TIME INST]; [НП А: MAX LEN CHAIN]; [ПОСЛЕДНЯЯ СДЕЛКА]; [КОЛИЧЕСТВО ЗАЯВОК КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]; [КОЛИЧЕСТВО СДЕЛОК КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1", "FVal2", "FVal3", "Val1", "Val2", "Val3", "PrevTradePrice", "OrderCount", "TradeCount"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТР(МОДУЛЬ(_1ОтклОтПослСделки),2)+\"%\"", "СТРОКА(КлиентИнстр:_1ОтношениеЗаявокКСделкам)", "СТРОКА(КлиентИнстр:_1ДлинаЦепочки)", "СТРОКА(_1НП1_1)+\"%\"", "СТРОКА(_1НП1_2)", "СТРОКА(_1НП1_3)", "СТРОКА(Инстр:ЦенаПредпослСделки)", "СТРОКА(КлиентИнстр:КолвоЗаявок)", "СТРОКА(КлиентИнстр:КолвоСделок)"}),
			new ReportConfigData("2",    //БУМАГА; [1];[ОТКЛОНЕНИЕ ОТ ЦЕНЫ ЗАКРЫТИЯ] EQ; [ОТНОШЕНИЕ ЗАЯВОК К СДЕЛКАМ MIN TYPE TRADES]; [ДЛИНА ЦЕПОЧКИ]; [% НЕЗАВИСИМОСТИ]; [MIN COUNT TRADES AT INST]; [НП Б: MAX LEN CHAIN]; [ПОСЛЕДНЯЯ СДЕЛКА]; [ЦЕНА ЗАКРЫТИЯ ВЧЕРА]; [КОЛИЧЕСТВО ЗАЯВОК КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]; [КОЛИЧЕСТВО СДЕЛОК КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1", "FVal2", "FVal3", "Val1", "Val2", "Val3", "PrevTradePrice", "PrevClosePrice", "OrderCount", "TradeCount"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТР(МОДУЛЬ(_1ОтклОтЦеныЗакрытияВчера),2)+\"%\"", "СТР(КлиентИнстр:_1ОтношениеЗаявокКСделкам,4)", "СТРОКА(КлиентИнстр:_1ДлинаЦепочки)", "СТРОКА(_1НП2_1)+\"%\"", "\"9\"", "СТРОКА(_1НП2_3)", "СТРОКА(Инстр:ЦенаПредпослСделки)", "СТРОКА(Инстр:ЦенаЗакрытияВчера)", "СТРОКА(КлиентИнстр:КолвоЗаявок)","СТРОКА(КлиентИнстр:КолвоСделок)"}),
			new ReportConfigData("3_1",    //БУМАГА; [ПАРА]; [КОЛИЧЕСТВО СДЕЛОК ПАРЫ TYPE TRADES]; [ДОЛЯ ОТ ОБЪЕМОВ СДЕЛОК ПАРЫ TYPE TRADES]; [% СДЕЛОК ПАРЫ ОТ ОБЩЕГО КОЛИЧ СДЕЛОК INST]; [НП В: MIN TIME SPGC DIFF PAIR]; TEST_3_1; TEST_3_2; [ОБЪЕМ ПОКУПОК ПАРЫ TYPE TRADES]; [ОБЪЕМ ПРОДАЖ ПАРЫ TYPE TRADES]; [СУММА ПОКУПОК ПАРЫ TYPE TRADES]; [СУММА ПРОДАЖ ПАРЫ TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1", "FVal2", "FVal3", "Val1", "Val2", "Val3", "BuyVolume", "SellVolume", "BuySum", "SellSum"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТРОКА(ПараКлиент:_1КолвоВзаимныхСделок)", "СТР(МОДУЛЬ(ПараКлиент:_1РазницаПокупокПродажПара),2)+\"%\"", "СТР(МОДУЛЬ(ПараКлиент:_1РазницаСуммПокупокПродажПара),2)+\"%\"", "\"5\"", "\"1%\"", "\"5%\"", "СТРОКА(ПараКлиент:ОбъемПокупок)", "СТРОКА(ПараКлиент:ОбъемПродаж)", "СТРОКА(ПараКлиент:СуммаПокупок)", "СТРОКА(ПараКлиент:СуммаПродаж)"}),
			new ReportConfigData("3_2",    //БУМАГА; [ПАРА]; [КОЛИЧЕСТВО СДЕЛОК ПАРЫ TYPE TRADES]; [ДОЛЯ ОТ ОБЪЕМОВ СДЕЛОК ПАРЫ TYPE TRADES]; [% СДЕЛОК ПАРЫ ОТ ОБЩЕГО КОЛИЧ СДЕЛОК INST]; [НП В: MIN TIME SPGC DIFF PAIR]; TEST_3_1; TEST_3_2; [ОБЪЕМ ПОКУПОК ПАРЫ TYPE TRADES]; [ОБЪЕМ ПРОДАЖ ПАРЫ TYPE TRADES]; [СУММА ПОКУПОК ПАРЫ TYPE TRADES]; [СУММА ПРОДАЖ ПАРЫ TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1", "FVal2", "FVal3", "Val1", "Val2", "Val3", "BuyVolume", "SellVolume", "BuySum", "SellSum"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТРОКА(ПараКлиент:_1КолвоВзаимныхСделок)", "СТР(МОДУЛЬ(ПараКлиент:_1РазницаПокупокПродажПара),2)+\"%\"", "СТР(МОДУЛЬ(ПараКлиент:_1РазницаСуммПокупокПродажПара),2)+\"%\"", "\"5\"", "\"1%\"", "\"5%\"", "СТРОКА(ПараКлиент:ОбъемПокупок)", "СТРОКА(ПараКлиент:ОбъемПродаж)", "СТРОКА(ПараКлиент:СуммаПокупок)", "СТРОКА(ПараКлиент:СуммаПродаж)"}),
			new ReportConfigData("4",    //БУМАГА; [ОТНОШЕНИЕ ЗАЯВОК К СДЕЛКАМ MIN TYPE TRADES]; [ОТКЛОНЕНИЕ УДАЛЕНий ОТ СДЕЛКИ WLD TYPE TRADES]; [ДОЛЯ УДАЛЕНИЙ ПОСЛЕ УЧАСТИЯ В ТОРГАХ TYPE TRADES]; [КРИТИЧЕСКАЯ ДОЛЯ УДАЛ. ЗАЯВОК TYPE TRADES]; [НП Г: ADD ERROR]; [НП Г: MIN COUNT ORDERS INST]; [ЦЕНА УДАЛЕНИЯ TYPE TRADES]; [УДАЛ ЗА ПОКУПКУ TYPE TRADES]; [КОЛИЧЕСТВО ЗАЯВОК КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]; [КОЛИЧЕСТВО СДЕЛОК КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]; [КОЛИЧЕСТВО УДАЛЕНИЙ КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]; [ЦЕНА СДЕЛКИ ПЕРЕД УДАЛ. TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1", "FVal2X", "FVal2Y", "FVal3", "Val1X", "Val2X", "Val2Y", "Val3", "WithdrawPrice", "WithdrawDirect", "OrderCount", "TradeCount", "WithdrawCount", "TradePrice"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТРОКА(КлиентИнстр:_1ОтношениеЗаявокКСделкам)", "СТР(МОДУЛЬ(_1ОтклУдаленнойЗаявкиОтСделки),2)+\"%\"", "СТРОКА(КлиентИнстр:_1КолвоОтклУдаленнойЗаявкиОтСделки)", "СТРОКА(КлиентИнстр:_1ОтношениеСнятийКЗаявкам)+\"%\"", "\"0.00001\"", "СТРОКА(_1НП_ОТЧ4_2)+\"%\"", "СТРОКА(_1НП4_2)", "\"99.99%\"", "СТРОКА(Снятие:Цена)", "СТРОКА(Снятие:Покуп)", "СТРОКА(КлиентИнстр:КолвоЗаявок)", "СТРОКА(КлиентИнстр:КолвоСделок)", "СТРОКА(КлиентИнстр:_1КолвоСнятий)", "СТРОКА(Снятие:ЦенаСделкиПередЗаявкой)"}),
			new ReportConfigData("5",    //БУМАГА; [ДОЛЯ СДЕЛОК ЗА СВОЙ СЧЕТ ТОЛЬКО ФИРМА ПРИ ЕГО НАЛИЧИИ КОЛИЧ В СДЕЛОК TYPE TRADES]; [ДОЛЯ СДЕЛОК ЗА СВОЙ СЧЕТ КЛИЕНТА И ФИРМЫ КОЛИЧ В СДЕЛОК TYPE TRADES]; [НП Д: MIN TIME FIRM OWN DEAL]; [НП Д: MAX TIME FIRM OWN DEAL]
									 new string[] {"SecTypeI", "FVal1", "FVal2", "Val1", "Val2"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТРОКА(ФирмИнстр:КолвоСобствЛучшеКлиент)", "СТРОКА(ФирмИнстр:_1КолвоСобствКлиентСделок)", "СТРОКА(_1НП5_1)", "СТРОКА(_1НП5_2)"}),
			new ReportConfigData("6",    //БУМАГА; [ОТКЛОНЕНИЕ ОТ СРЕДНЕВЗВЕШЕННОЙ ЦЕНЫ КОЛИЧ С ОТКЛОНЕНИЕМ TYPE TRADES]; [ОТКЛОНЕНИЕ ОТ СРЕДНЕВЗВЕШЕННОЙ ЦЕНЫ]; [ОТНОШЕНИЕ ЗАЯВОК К СДЕЛКАМ MIN TYPE TRADES]; [ДОЛЯ СДЕЛОК ЗА СЕССИЮ TYPE TRADES]; НП Е: TIME TEST1; TEST2; [НАРУШЕНИЯ В ЦЕНЕ ОЦЕНКИ ТЕК СРЕДНЕВЗВЕШ]; [ВРЕМЯ ОЦЕНКИ ТЕКУЩЕЙ СРЕДНЕВЗВЕШЕННОЙ]; [КОЛИЧЕСТВО ЗАЯВОК КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]; [КОЛИЧЕСТВО СДЕЛОК КЛИЕНТА ЗА ДЕНЬ TYPE TRADES]; [СЕССИЯ ВЕЧЕРНЯЯ]; [СУММА ДНЕВНЫХ СДЕЛОК КЛИЕНТА TYPE TRADES]; [СУММА ВЕЧЕРНИХ СДЕЛОК КЛИЕНТА TYPE TRADES]; [СУММА ДНЕВНЫХ СДЕЛОК TYPE TRADES]; [СУММА ВЕЧЕРНИХ СДЕЛОК TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1X", "FVal1Y", "FVal2", "FVal3", "Val1X", "Val1Y", "Val2", "Val3", "CurAvgPrice", "CurAvgPriceTime", "OrderCount", "TradeCount", "isEvening", "ClientSumD", "ClientSumE", "InstrSumD", "InstrSumE"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТРОКА(КлиентИнстр:_1КолвоОтклОтСредневзвH6)", "СТР(МОДУЛЬ(_1ОтклОтСредневзв),2)+\"%\"", "СТР(КлиентИнстр:_1ОтношениеЗаявокКСделкам,2)", "СТР(КлиентИнстр:_1ДоляСделокЗаСессию,2)", "СТРОКА(_1НП6_1)", "СТРОКА(_1НП_ОТЧ6_1)+\"%\"", "СТРОКА(_1НП6_2)", "СТРОКА(_1НП6_3)", "СТРОКА(Инстр:ЦенаТекСредневзв)", "СТРОКА(Инстр:ВремяТекСредневзв)", "СТРОКА(КлиентИнстр:КолвоЗаявок)", "СТРОКА(КлиентИнстр:КолвоСделок)", "СТРОКА(СессияВечерняя)", "СТРОКА(КлиентИнстр:СуммаСделокДневная)", "СТРОКА(КлиентИнстр:СуммаСделокВечерняя)", "СТРОКА(Инстр:СуммаСделокДневная)", "СТРОКА(Инстр:СуммаСделокВечерняя)"}),
			new ReportConfigData("7",    //БУМАГА; [ДОЛЯ УЧАСТНИКА TYPE TRADES]; [ОТКЛОНЕНИЕ УЧАСТНИКА ОТ ИСТОРИИ TYPE TRADES]; [ИЗМЕНЕНИЕ СУММЫ ТОРГОВ ОТ ВЧЕРА]; НП З: TEST_1; TEST_2; TEST_3; [СУММА СДЕЛОК КЛИЕНТА TYPE TRADES]; [СУММА СДЕЛОК TYPE TRADES]; [СРЕДНЕЕ ЗНАЧЕНИЕ СУММЫ ТОРГОВ ИСТОРИИ TYPE TRADES]; [СУММА СДЕЛОК ВЧЕРА]
									 new string[] {"SecTypeI", "FVal1", "FVal2", "FVal3", "Val1", "Val2", "Val3", "СуммаСделокКлиентИнстр", "СуммаСделокИнстр", "СреднСуммаТорговИст", "СуммаСделокВчера"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТР(КлиентИнстр:ДоляУчастника,2)+\"%\"", "СТР(КлиентИнстр:ОтклСуммыУчастникаОтИстории,2)+\"%\"", "СТР(Инстр:ИзмСуммыТорговОтВчера,2)", "СТРОКА(НП7_1)+\"%\"", "СТРОКА(НП7_2)+\"%\"", "СТРОКА(НП7_3)", "СТР(КлиентИнстр:СуммаСделок,2)", "СТР(Инстр:СуммаСделок,2)", "СТР(КлиентИнстр:СреднСуммаТорговИст,2)", "СТР(Инстр:СуммаСделокВчера,2)"}),
			new ReportConfigData("8",    //БУМАГА; [ОТКЛОНЕНИЕ ОТ СРЕДНЕВЗВЕШЕННОЙ ЦЕНЫ КОЛИЧ С ОТКЛОНЕНИЕМ TYPE TRADES]; [МИНИМАЛЬНОЕ ОТКЛОНЕНИЕ СУММ ПОК И ПРОД КЛИЕНТА ОТ СРЕДНЕДНЕВНОГО INST]; [МАКСИМАЛЬНОЕ ОТКЛОНЕНИЕ СУММЫ ПРОДАЖ ОТ СРЕДНЕДНЕВНОГО INST]; [МАКСИМАЛЬНОЕ ОТКЛОНЕНИЕ СУММЫ ПОКУПОК ОТ СРЕДНЕДНЕВНОГО INST]; [НП И: MAX CLIENT OW DEAL]; [НП И: TIME TEST6]; [НП И: TEST1]; [НП И: TEST2]; [НП И: TEST3]; [ОТКЛОНЕНИЕ ОТ СРЕДНЕВЗВЕШЕННОЙ ЦЕНЫ]; [ВРЕМЯ ОЦЕНКИ ТЕКУЩЕЙ СРЕДНЕВЗВЕШЕННОЙ]; [СУММА СДЕЛОК ПОКУПОК КЛИЕНТА TYPE TRADES]; [СУММА СДЕЛОК ПРОДАЖ КЛИЕНТА TYPE TRADES]; [БОЛЬШЕ ИЗ ОБЪЕМОВ ПОКУПОК И ПРОДАЖ КЛИЕНТА TYPE TRADES]; [ОБЪЕМ СДЕЛОК TYPE TRADES]; [СУММА ТОРГОВ КЛИЕНТА TYPE TRADES]; [СУММА ТОРГОВ TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1X", "FVal1Y", "FVal2MIN", "FVal2_1", "FVal2_2", "FVal3", "Val1X", "Val1Y", "Val2", "Val3", "CurAvgPrice", "CurAvgPriceTime", "BuyClientSum", "SellClientSum", "MaxAmountBuySellTrades", "InstrAmountTrades", "СуммаСделокКлиентИнстр", "СуммаСделокИнстр"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТРОКА(КлиентИнстр:_1КолвоОтклОтСредневзвH8)", "СТР(МОДУЛЬ(_1ОтклОтСредневзв),2)+\"%\"", "СТРОКА(МИНИМУМ(МОДУЛЬ(КлиентИнстр:_1ОтклСуммыПродажОтПокупок),МОДУЛЬ(КлиентИнстр:_1ОтклСуммыПокупокОтПродаж)))", "СТРОКА(МОДУЛЬ(КлиентИнстр:_1ОтклСуммыПродажОтПокупок))", "СТРОКА(МОДУЛЬ(КлиентИнстр:_1ОтклСуммыПокупокОтПродаж))", "СТР(МАКСИМУМ(КлиентИнстр:_1ДоляОбъемаПокупок,КлиентИнстр:_1ДоляОбъемаПродаж),2)+\"%\"", "СТРОКА(_1НП8_1)", "СТРОКА(_1НП_ОТЧ8_1)+\"%\"", "\"3%\"", "СТРОКА(_1НП8_3)+\"%\"", "СТРОКА(Инстр:ЦенаТекСредневзв)", "СТРОКА(Инстр:ВремяТекСредневзв)", "СТРОКА(ПокКлиент:СуммаСделок)", "СТРОКА(ПродКлиент:СуммаСделок)", "СТРОКА(МАКСИМУМ(КлиентИнстр:ОбъемПокупок,КлиентИнстр:ОбъемПродаж))", "СТРОКА(Инстр:ОбъемСделок)", "СТРОКА(КлиентИнстр:СуммаСделок)", "СТРОКА(Инстр:СуммаСделок)"}),
			new ReportConfigData("9",    //БУМАГА; [ОТКЛОНЕНИЕ ОТ ПОСЛЕДНЕЙ СДЕЛКИ]; [ОТКЛОНЕНИЕ ОТ ФОНДОВОГО ИНДЕКСА ПО СДЕЛКЕ]; [ДОЛЯ СДЕЛОК ЗА СЕССИЮ TYPE TRADES]; НП К: TIME TEST1; TEST2; TEST3; [ПОСЛЕДНЯЯ СДЕЛКА]; [ФОНДОВЫЙ ИНДЕКС ПО СДЕЛКЕ]; [ФОНДОВЫЙ ИНДЕКС ПОСЛЕ ПРЕДЫДУЩЕЙ СДЕЛКИ]; [СЕССИЯ ВЕЧЕРНЯЯ]; [СУММА ДНЕВНЫХ СДЕЛОК КЛИЕНТА TYPE TRADES]; [СУММА ВЕЧЕРНИХ СДЕЛОК КЛИЕНТА TYPE TRADES]; [СУММА ДНЕВНЫХ СДЕЛОК TYPE TRADES]; [СУММА ВЕЧЕРНИХ СДЕЛОК TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1", "FVal2", "FVal3", "Val1", "Val2", "Val3", "PrevTradePrice", "FondIndex", "FondIndexPrev", "isEvening", "ClientSumD", "ClientSumE", "InstrSumD", "InstrSumE"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТРОКА(МОДУЛЬ(_1ОтклОтПослСделки))+\"%\"", "СТРОКА(МОДУЛЬ(_1ОтклФондИндПоСделке))+\"%\"", "СТР(КлиентИнстр:_1ДоляСделокЗаСессию,2)+\"%\"", "СТРОКА(_1НП9_1)+\"%\"", "СТРОКА(_1НП9_2)+\"%\"", "СТРОКА(_1НП9_3)+\"%\"", "СТРОКА(Инстр:ЦенаПредпослСделки)", "СТР(_1ФондИндПоСделке,2)", "СТР(_1ФондИндПоПредСделке,2)", "СТРОКА(СессияВечерняя)", "СТРОКА(КлиентИнстр:СуммаСделокДневная)", "СТРОКА(КлиентИнстр:СуммаСделокВечерняя)", "СТРОКА(Инстр:СуммаСделокДневная)", "СТРОКА(Инстр:СуммаСделокВечерняя)"}),
			new ReportConfigData("10",   //БУМАГА; [ОТКЛОНЕНИЕ ОТ ЦЕНЫ ЗАКРЫТИЯ] EQ; [КОЛИЧ С ОТКЛОН ОТ ЦЕНЫ ЗАКРЫТИЯ EQ]; [ДОЛЯ УЧАСТНИКА TYPE TRADES]; НП Л: TIME TEST1; TEST2; [ЦЕНА ЗАКРЫТИЯ ВЧЕРА]; [КОЛИЧЕСТВО ДНЕЙ С ПРОШЛЫХ ТОРГОВ]; [СУММА СДЕЛОК КЛИЕНТА TYPE TRADES]; [СУММА СДЕЛОК TYPE TRADES]
									 new string[] {"SecTypeI", "FVal1X", "FVal1Y", "FVal2", "Val1X", "Val1Y", "Val2", "PrevClosePrice", "DaysFromPrev", "СуммаСделокКлиентИнстр", "СуммаСделокИнстр"},
									 new string[] {"СТРОКА(ВидБумаги)", "СТР(МОДУЛЬ(_1ОтклОтЦеныЗакрытияВчера),2)+\"%\"", "СТРОКА(_1КолвоОтклОтЦеныЗакрытияВчера10)", "СТР(КлиентИнстр:_1ДоляУчастника,2)+\"%\"", "СТРОКА(_1НП_ОТЧ10_1)+\"%\"", "СТРОКА(_1НП10_1)", "СТРОКА(_1НП10_2)+\"%\"", "СТРОКА(ЦенаЗакрытияВчера)", "СТРОКА(КолвоДнейСПрошлыхТоргов)", "СТРОКА(КлиентИнстр:СуммаСделок)", "СТРОКА(Инстр:СуммаСделок)"}),
		};

		/// <summary>
		/// The same layout is used for the FO market. The first entry is the "not set" line at the
		/// top of the criterion list.
		/// </summary>
		private static ReportConfigData[] _repdatalistFo =
		{ 
			new ReportConfigData("", null, null),  //«не задавать» - это первая строка в списке выбора критерия
			new ReportConfigData("СР1",     //Бумага; [1]; [Отклонение от послед сделки]; [Объем торgов с отклонением]; [Объем сделок]; [Объем торgов]; [ПС]; [Последняя сделка]; [FO.КД.1.Код]; [FO.ПД.1.Код]+[FO.ПД.2.Код]; [FO.Клиент.Код]
								new string[] {"FVal1", "FVal2", "Val1", "Val2", "PrevTradePrice", "SpecCod", "CPSpecCod", "ОбъемСделок", "ОбъемТоргов"},
								new string[] {
									"СТР(Инстр:ОтклОтПослСделки,4)+\"%\"",
									"СТР((КлиентИнстр:ОбъемСделокСОтклЦеныДляКрит1/ЧИСЛО(Инстр:ОбъемСделок))*100,4)+\"%\"",
									"\"5%\"",
									"\"35%\"",
									"СТР(Инстр:ЦенаПредпослСделки,4)",
									"КлиентИнстр:Код",
									"ПараКлиент:Код1+ПараКлиент:Код2",
									"СТРОКА(КлиентИнстр:ОбъемСделокСОтклЦеныДляКрит1)",
									"СТРОКА(Инстр:ОбъемСделок)"
								}),
			new ReportConfigData("СР2",     //Бумага; [1]; [Отклонение от послед сделки]; [Объем торгов с отклонением]; [Объем сделок]; [Объем торгов]; [ПС]; [Последняя сделка]; [FO.КД.1.Код]; [FO.ПД.1.Код]+[FO.ПД.2.Код]; [FO.Клиент.Код]
								new string[] {"FVal1", "FVal2", "Val1", "Val2", "PrevTradePrice", "SpecCod", "CPSpecCod", "ОбъемСделок", "ОбъемТоргов"},
								new string[] {
									"СТР(Инстр:ОтклОтПослСделки,4)+\"%\"",
									"СТР((КлиентИнстр:ОбъемСделокСОтклЦеныДляКрит2/ЧИСЛО(Инстр:ОбъемСделок))*100,4)+\"%\"",
									"\"5%\"",
									"\"50%\"",
									"СТР(Инстр:ЦенаПредпослСделки,4)",
									"КлиентИнстр:Код",
									"ПараКлиент:Код1+ПараКлиент:Код2",
									"СТРОКА(КлиентИнстр:ОбъемСделокСОтклЦеныДляКрит2)",
									"СТРОКА(Инстр:ОбъемСделок)"
								}),
			new ReportConfigData("СР3",     //Бумага; [1]; [Дельта пары]; [Объем сделок пары]; [FO.КД.1.Код]; [FO.ПД.1.Код]+[FO.ПД.2.Код]
			//										[Отступ по объему]; [Отступ по выручке]; [Объем покупок пары]; [Объем продаж пары]; [Объем сделок]; [Объем торгов]
								new string[] {"FVal1", "FVal2", "FVal3", "Val1", "Val2", "Val3", "SpecCod", "CPSpecCod", "ОбъемПокупок", "ОбъемПродаж", "ОбъемСделок", "ОбъемТоргов" },
								new string[] {
									"СТРОКА(ПараКлиент:КолвоВзаимныхСделок)",
									"СТР(ПараКлиент:РазницаПокупокПродажПара,4)+\"%\"",
									"СТР(ПараКлиент:ДоляОбъемаВзаимныхСделокОтОбъемаТоргов,4)+\"%\"",
									"\"5\"",
									"\"1%\"",
									"\"20%\"",
									"КлиентИнстр:Код",
									"ПараКлиент:Код1+ПараКлиент:Код2",
									"СТРОКА(ПараКлиент:ОбъемПокупок)",
									"СТРОКА(ПараКлиент:ОбъемПродаж)",
									"СТРОКА(ПараКлиент:ОбъемПокупок + ПараКлиент:ОбъемПродаж)",
									"СТРОКА(Инстр:ОбъемСделок)"
								}),
			new ReportConfigData("СР4_1",     //Бумага; [1]; [Средняя цена покупки - средняя цена покупки вышестоящего]; [Объем]; [FO.КД.1.Код]; [FO.ПД.1.Код]+[FO.ПД.2.Код]
											//[Средняя цена покупки - средняя цена покупки вышестоящего]
											//[Средняя цена покупки]
								new string[] {"FVal1", "FVal2", "Val1", "Val2", "SpecCod", "CPSpecCod", "AvgPriceFirm", "AvgPriceClient"},
								new string[] {
									"СТР(((100*ФирмИнстр:СуммаЦенПокупокФирм/ФирмИнстр:КолвоПокупокФирм)/(КлиентИнстр:СуммаЦенПокупок/КлиентИнстр:КолвоПокупокКлиент))-100,4)+\"%\"",		//FVal1
									"СТР(КлиентИнстр:СуммаСделок,2)", //FVal2	
									"\"-5%\"",	//Val1
									"\"100000\"",	//Val2
									"Клиент:Код",						//SpecCod
									"ПараКлиент:Код1+ПараКлиент:Код2",	//CPSpecCod
									"СТР(ФирмИнстр:СуммаЦенПокупокФирм/ФирмИнстр:КолвоПокупокФирм,2)",	//AvgPriceFirm
									"СТР(КлиентИнстр:СуммаЦенПокупок/КлиентИнстр:КолвоПокупокКлиент,2)"	//AvgPriceClient
								}),
			new ReportConfigData("СР4_2",     //Бумага; [1]; [Средняя цена покупки - средняя цена продажи вышестоящего]; [Объем]; [FO.КД.1.Код]; [FO.ПД.1.Код]+[FO.ПД.2.Код]
											//[Средняя цена продажи вышестоящего]
											//[Средняя цена покупки]
								new string[] {"FVal1", "FVal2", "Val1", "Val2", "SpecCod", "CPSpecCod", "AvgPriceFirm", "AvgPriceClient"},
								new string[] {
									"СТР(((100*ФирмИнстр:СуммаЦенПродажФирм/ФирмИнстр:КолвоПродажФирм)/(КлиентИнстр:СуммаЦенПокупок/КлиентИнстр:КолвоПокупокКлиент))-100,4)+\"%\"",	//FVal1
									"СТР(КлиентИнстр:СуммаСделок,2)",	//FVal2
									"\"5%\"",	//Val1
									"\"100000\"",	//Val2
									"Клиент:Код",						//SpecCod
									"ПараКлиент:Код1+ПараКлиент:Код2",	//CPSpecCod
									"СТР(ФирмИнстр:СуммаЦенПродажФирм/ФирмИнстр:КолвоПродажФирм,2)",	//AvgPriceFirm
									"СТР(КлиентИнстр:СуммаЦенПокупок/КлиентИнстр:КолвоПокупокКлиент,2)"	//AvgPriceClient
								}),
			new ReportConfigData("СР5",     //Бумага; [1]; [Размах цены]; [Доля колв сделок]; [FO.КД.1.Код]; [FO.ПД.1.Код]+[FO.ПД.2.Код]; [Макс цена]; [Мин цена]; [Колв сделок клиент]; [Колв сделок]
								new string[] {"FVal1", "FVal2", "Val1", "Val2", "SpecCod", "CPSpecCod", "MaxPrice", "MinPrice", "КлиентКолвоСделок", "ИнстрКолвоСделок"},
								new string[] {
									"СТР(100*(КлиентИнстр:МаксЦенаСделки-КлиентИнстр:МинЦенаСделки)/КлиентИнстр:МинЦенаСделки,4)+\"%\"",
									"СТР(100*КлиентИнстр:КолвоСделок/Инстр:КолвоСделок,4)+\"%\"",
									"\"20%\"",
									"\"20%\"",
									"КлиентИнстр:Код",
									"ПараКлиент:Код1+ПараКлиент:Код2",
									"СТР(КлиентИнстр:МаксЦенаСделки,4)",
									"СТР(КлиентИнстр:МинЦенаСделки,4)",
									"СТРОКА(КлиентИнстр:КолвоСделок)",
									"СТРОКА(Инстр:КолвоСделок)"
								})
		};
		#endregion

		private static string Between {get {return "=";}}
		private static string End {get { return "\\n";}}
		private static string EndFinal {get { return "\n"; } }	//это символ, действительно необходимый для Excel
		/// <summary>
		/// This joins a name and a value: the name is followed by ="+ and then the raw value
		/// expression.
		/// </summary>
		private static string BetweenRaw {get {return Between + "\"+";}}
		/// <summary>
		/// This goes between parameters and is written as +"\n with a literal backslash-n, so the
		/// whole chain stays a single string expression.
		/// </summary>
		private static string EndRaw {get {return "+\"" + End;}}

		#region конструктор и инициализация
		public ReportExcelModify() : base()
		{
			_initIndex = -1;
			_lastIndex = -1;

			InitializeComponent();

			_dt = new DataTable();
			_dt.Columns.Add("Name");
			_dt.Columns.Add("Value");
			DGVParams.DataSource = _dt;

			DataGridViewColumn col = DGVParams.Columns["Name"];
			col.HeaderText = "Наименование параметра";
			col.ReadOnly = true;
			col.Width = 170;

			col = DGVParams.Columns["Value"];
			col.HeaderText = "Значение";
			//растягивается на все доступное поверхностное пространство окна
			col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			
			// The FO market uses its own list of sets, and every other market uses the EQ list.
			// Set positions in the combo box match positions in the chosen array.
			if (GlobalSettings.Market.DirName.Equals("FO")) { _repdatalist = _repdatalistFo; }
			else { _repdatalist = _repdatalistEq; }

			// The combo items are filled in array order, so a combo index is also an index into
			// _repdatalist and _workData.
			foreach (ReportConfigData rp in _repdatalist)
				paramNumber.Items.Add(rp.CritNumber);
			paramNumber.SelectedIndex = 0;
			// The handler is attached after the first selection so that the initial SelectedIndex
			// = 0 does not save anything before Init has created _workData.
			paramNumber.SelectedIndexChanged += new EventHandler(paramNumber_TextChanged);

			// Closing is cancelled and the form is hidden, so one instance is reused and keeps its
			// state until the next Init.
			FormClosing += Form_OnClose;	//вместо закрытия форма скрывается и используется повторно
		}

		public void Init(String critName, string paramStr)
		{
			Text = "Параметры для критерия \""+critName+"\"";
			_dt.Rows.Clear();

			// Working texts are kept per set position and are rebuilt on every Init, so edits from
			// an earlier opening do not carry over.
			_workData = new string[_repdatalist.Length];
			_initString = paramStr;
			
			_initIndex = DefineCriteriaNumber(_initString);
			_lastIndex = _initIndex;

			// Setting SelectedIndex fires paramNumber_TextChanged, which writes the grid into
			// _workData[_lastIndex]. _lastIndex already equals _initIndex at this point, and the
			// Init text is put into that slot right after the handler runs.
			paramNumber.SelectedIndex = _initIndex;
			if (_initIndex > 0)
			{
				//теперь следим за изменениями этой строки - изменения, внесеные пользователем, не сбросятся, пока
				//он эти изменения не отменит и не выберет новый набор параметров
				_workData[_initIndex] = _initString;
			}
			DgvDataFromText();
		}

		#endregion

		#region вспомогательные функции
		//0 = критерий не найден или не задан
		private int DefineCriteriaNumber(string rawText)
		{
			string findName = null;
			// The stored text is a chain of name="+value pieces joined by +"\n (a backslash and n,
			// not a newline). Splitting on EndRaw yields one piece per parameter, and empty pieces
			// are dropped.
			foreach (string s in rawText.Split(new String[] { EndRaw }, StringSplitOptions.RemoveEmptyEntries))
			{
				// The split is limited to two parts because a value is an expression that may
				// contain "=" or "+" itself. Only the first BetweenRaw separates the name from the
				// value.
				string[] sPair = s.Split(new string[] { BetweenRaw }, 2, StringSplitOptions.None);
				// Only the first piece carries a leading quote, since the chain begins with
				// "CriteriaGroup. TrimStart removes that quote so the name compares equal.
				if ((sPair.GetLength(0) == 2) && sPair[0].TrimStart('\"').Equals("CriteriaGroup"))
				{
					// The set number is written between quotes, for example "3_1", and the quotes
					// are trimmed before it is compared with CritNumber.
					findName = sPair[1].Trim('\"');
					break;
				}
			}
			// A missing or empty CriteriaGroup gives 0, which selects the empty "not set" entry at
			// position 0 of the list.
			if (findName == null || findName.Length == 0) return 0;


			// The search starts at 1 so the empty entry at position 0 can never match a name.
			for (int i = 1; i < _repdatalist.Length; i++)
			{
				if (findName.Equals(_repdatalist[i].CritNumber)) return i;
			}

			return 0;
		}

		private void DgvDataFromText()
		{
			_dt.Rows.Clear();
			// Position 0 is the empty set, which has no ParamName list, so the grid is left empty
			// for it.
			if (paramNumber.SelectedIndex < 1) return;		//пустое задание умолчаний разбирать не нужно
			int i;
			string rawText = _workData[paramNumber.SelectedIndex];
			string[] data = new string[_repdatalist[paramNumber.SelectedIndex].ParamName.Length];

			//разбор задания
			if (rawText != null && rawText.Length > 2)
			{
				foreach (string s in rawText.Split(new String[] { EndRaw }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] sPair = s.Split(new string[] { BetweenRaw }, 2, StringSplitOptions.None);
					if (sPair.GetLength(0) == 2)
					{
						i = 0;
						foreach (string x in _repdatalist[paramNumber.SelectedIndex].ParamName)
						{
							if (x.Equals(sPair[0].TrimStart('\"')))
							{
								// The value is kept as raw expression text, without trimming or
								// unquoting, so a save writes it back unchanged. If a name occurs
								// twice, the later value wins. Names that are not in this set's
								// ParamName list are dropped.
								data[i] = sPair[1];
								break;
							}
							i++;
						}
					}
				}
			}

			i = 0;
			// The grid always shows every parameter of the set in ParamName order, and parameters
			// absent from the text get empty values.
			foreach (string x in _repdatalist[paramNumber.SelectedIndex].ParamName) _dt.Rows.Add(x, data[i++]);
		}

		private void DgvDataFromData(bool isClear)
		{
			if (paramNumber.SelectedIndex < 1) return;		//пустое задание умолчаний разбирать не нужно
			_dt.Rows.Clear();
			int i = 0;
			// isClear gives all-empty values. If the set has no DefaultValue, the values are also
			// empty instead of the defaults.
			string[] data = (isClear || (_repdatalist[paramNumber.SelectedIndex].DefaultValue == null)) ?
				new string[_repdatalist[paramNumber.SelectedIndex].ParamName.Length] : _repdatalist[paramNumber.SelectedIndex].DefaultValue;
			// The guard on data.Length keeps a DefaultValue array shorter than ParamName from
			// throwing. Parameters past its end get empty values.
			foreach (string x in _repdatalist[paramNumber.SelectedIndex].ParamName) { _dt.Rows.Add(x, (i < data.Length) ? data[i] : null); i++; }
		}

		private string SaveParamToRawText()
		{
			string res = "";
			foreach (DataRow r in _dt.Rows)
			{
				// Rows with empty or blank values are left out of the output, so clearing a value
				// drops the parameter instead of saving it empty.
				string vs = r[1].ToString().Trim();
				if (vs.Length > 0)
					res += EndRaw + r[0] + BetweenRaw + vs;
			}

			if (res.Length > 0)
			{
				// _lastIndex, not the combo index, names the set, because during a selection
				// change the grid still holds the rows of the previous set. Example: a row FVal1
				// with value СТРОКА(X) under set "1" gives
				// "CriteriaGroup="+"1"+"\nFVal1="+СТРОКА(X).
				return "\"CriteriaGroup"+BetweenRaw+"\"" + _repdatalist[_lastIndex].CritNumber + "\"" + res;
			}
			else
			{
				// With no non-empty values the result is the literal two-character string "", and
				// the set number is not written. DefineCriteriaNumber maps such text back to 0,
				// the empty set.
				return "\"\"";
			}
		}

		public string GetReportParams() { return SaveParamToRawText(); }

		//диалог не закрывается, а скрывается, чтобы повторно использовать уже созданную форму
		private void Form_OnClose(object sender, FormClosingEventArgs e) { Hide(); e.Cancel = true; }

		#endregion

		#region обработчики событий

		private void paramNumber_TextChanged(object sender, EventArgs e)
		{
			// Stores the grid text of the set being left before switching, so edits to each set
			// survive moving between sets until Init is called again. _lastIndex must still hold
			// the old index here, so it is updated only after the save.
			_workData[_lastIndex] = SaveParamToRawText();
			_lastIndex = paramNumber.SelectedIndex;
			DgvDataFromText();
		}

		private void butRevert_Click(object sender, EventArgs e)
		{
			if (paramNumber.SelectedIndex < 1) return;

			// Restoring the set that came with Init reloads the text given to Init. For any other
			// set there is no original text, so the values are cleared instead.
			if (_initIndex == paramNumber.SelectedIndex && _initIndex > 0)
			{
				_workData[_initIndex] = _initString;
				DgvDataFromText();
			}
			else
			{
				DgvDataFromData(true);
			}
		}

		private void butDefault_Click(object sender, EventArgs e) { DgvDataFromData(false); }

		#endregion

		#region IDesignerGeneratedCode - инициализация полей
		private IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {  components.Dispose();  }
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.butDefault = new System.Windows.Forms.Button();
			this.butRevert = new System.Windows.Forms.Button();
			this.paramNumber = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.DGVParams = new System.Windows.Forms.DataGridView();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.DGVParams)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.butDefault);
			this.panel1.Controls.Add(this.butRevert);
			this.panel1.Controls.Add(this.paramNumber);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(622, 39);
			this.panel1.TabIndex = 0;
			// 
			// butDefault
			// 
			this.butDefault.Location = new System.Drawing.Point(473, 8);
			this.butDefault.Name = "butDefault";
			this.butDefault.Size = new System.Drawing.Size(144, 23);
			this.butDefault.TabIndex = 3;
			this.butDefault.Text = "Значения по умолчанию";
			this.butDefault.UseVisualStyleBackColor = true;
			this.butDefault.Click += new System.EventHandler(this.butDefault_Click);
			// 
			// butRevert
			// 
			this.butRevert.Location = new System.Drawing.Point(376, 8);
			this.butRevert.Name = "butRevert";
			this.butRevert.Size = new System.Drawing.Size(91, 23);
			this.butRevert.TabIndex = 2;
			this.butRevert.Text = "Восстановить";
			this.butRevert.UseVisualStyleBackColor = true;
			this.butRevert.Click += new System.EventHandler(this.butRevert_Click);
			// 
			// paramNumber
			// 
			this.paramNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.paramNumber.FormattingEnabled = true;
			this.paramNumber.Location = new System.Drawing.Point(282, 9);
			this.paramNumber.Name = "paramNumber";
			this.paramNumber.Size = new System.Drawing.Size(86, 21);
			this.paramNumber.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(264, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Набор параметров для официального критерия №";
			// 
			// DGVParams
			// 
			this.DGVParams.AllowUserToAddRows = false;
			this.DGVParams.AllowUserToDeleteRows = false;
			this.DGVParams.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.DGVParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DGVParams.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			this.DGVParams.Location = new System.Drawing.Point(0, 39);
			this.DGVParams.Name = "DGVParams";
			this.DGVParams.Size = new System.Drawing.Size(622, 392);
			this.DGVParams.TabIndex = 1;
			// 
			// ReportExcelModify
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(622, 431);
			this.Controls.Add(this.DGVParams);
			this.Controls.Add(this.panel1);
			this.Name = "ReportExcelModify";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Настройка отчётов Excel";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.DGVParams)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private ReportConfigData[] _repdatalist;
		private Panel panel1;
		private DataGridView DGVParams;

		private Label label1;
		private ComboBox paramNumber;
		private Button butRevert;
		private Button butDefault;

		private delegate void OperateForm(String name);
		public void SafeShow(String critName)
		{
			// The form can be shown from a non-UI thread, and Invoke runs ShowOrActivate on the
			// thread that owns the form.
			if (this.InvokeRequired) { Invoke(new OperateForm(ShowOrActivate), new string[] { critName } ); }
			else ShowOrActivate(critName);
		}

		private void ShowOrActivate(String newName) { this.Text = "Параметры для критерия \""+newName+"\""; Show(); Activate(); }

	}
}
