-- Sample content of the stand-in back end (loaded by stubs/backend.sh after db/schema.sql): the
-- stock market (schema safraneq_cl) with one trading day dated the day of loading, two users and
-- their PostgreSQL login roles, metrics, criteria, tasks with results, signals, rests and groups.
SET client_min_messages = warning;
SELECT to_char(current_date, 'YYYYMMDD') AS today \gset

-- Login roles: the gateway signs a user in with these passwords.
DO $$ BEGIN CREATE ROLE c4t_users NOLOGIN; EXCEPTION WHEN duplicate_object OR unique_violation THEN NULL; END $$;
DO $$ BEGIN CREATE ROLE c4t_br LOGIN; EXCEPTION WHEN duplicate_object OR unique_violation THEN NULL; END $$;
DO $$ BEGIN CREATE ROLE c4t_guest LOGIN; EXCEPTION WHEN duplicate_object OR unique_violation THEN NULL; END $$;
ALTER ROLE c4t_br PASSWORD 'c4tbr-pass';
ALTER ROLE c4t_guest PASSWORD 'c4tguest-pass';
GRANT c4t_users TO c4t_br, c4t_guest;

INSERT INTO pelvono.ug_users VALUES (3, 'c4t_br', 'Аналитик отдела контроля'), (2, 'c4t_guest', 'Наблюдатель');

SET search_path = safraneq_cl, public;

-- c4t_br may do every action (enum Actions, 0..37); c4t_guest none.
INSERT INTO frc_action_control_list SELECT 3, a FROM generate_series(0, 37) a;

INSERT INTO dd_board VALUES ('EQBR', 'Т+: Основной режим'), ('EQNE', 'Т+: Переговорные сделки'), ('SMAL', 'Т+: Неполные лоты');
INSERT INTO dd_security VALUES
    ('SBER', 'Сбербанк России ао', 'EQBR', '10301481B', '7707083893'),
    ('GAZP', 'Газпром ао', 'EQBR', '1-02-00028-A', '7736050003'),
    ('LKOH', 'ЛУКОЙЛ ао', 'EQBR', '1-01-00077-A', '7708004767');
INSERT INTO dd_firm VALUES
    ('MC0001', 'ООО "Брокер Альфа"', 'Брокер Альфа', 'Брокер', 'Первая категория', '7701000001'),
    ('MC0002', 'АО "Инвест Бета"', 'Инвест Бета', 'Брокер', 'Вторая категория', '7702000002'),
    ('MC0003', 'ПАО "Банк Гамма"', 'Банк Гамма', 'Банк', 'Первая категория', '7703000003');
INSERT INTO dd_account VALUES ('L01-00000F01', 'MC0001', 'Т+'), ('L01-00000F02', 'MC0002', 'Т+'), ('L01-00000F03', 'MC0003', 'Т+');
INSERT INTO frc_clientsview VALUES
    ('MC0001', 'CL001', 'Иванов Иван Иванович'), ('MC0001', 'CL002', 'Петров Пётр Петрович'),
    ('MC0002', 'CL003', 'Сидорова Анна Сергеевна'), ('MC0003', 'CL004', 'ООО "Ромашка"'),
    ('MC0003', 'CL005', 'Кузнецов Олег Андреевич');
INSERT INTO frc_usergroups_view
    SELECT CASE c.clientcode WHEN 'CL002' THEN 'UG1' WHEN 'CL005' THEN 'UG3' WHEN 'CL004' THEN 'UG3' WHEN 'CL003' THEN 'UG2' ELSE 'UG1' END,
           c.firmid, c.clientcode, c.details, f.firmname, f.inn, c.clientcode
    FROM frc_clientsview c JOIN dd_firm f ON f.partcode = c.firmid;

INSERT INTO frc_transactiontypes VALUES (1, 'Заявка'), (2, 'Снятие'), (4, 'Сделка'), (8, 'Сигнал'), (16, 'Управляющее событие'), (32, 'Открытие цены');
-- One trading day. ID numbers every event of the day (orders, trades, withdrawals) in time order.
INSERT INTO frc_ordersview (evdate, id, orderno, ordertime, status, buysell, usercode, firmcode, trdacccode, clientcode,
                            secboard, seccode, price, quantity, balance, withdrawtime, negdeal, cpfirmcode)
SELECT :today, o.*, ' ', NULL FROM (VALUES
    (1, 1001, 100001, 'O', 'B', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL001', 'EQBR', 'SBER', 250.00, 100, 20, 0),
    (2, 1011, 100103, 'W', 'B', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQBR', 'GAZP', 160.10, 1000, 600, 140007),
    (3, 1012, 100204, 'M', 'S', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL001', 'EQBR', 'GAZP', 160.30, 600, 0, 0),
    (4, 1015, 100305, 'O', 'S', 'MU0003001', 'MC0003', 'L01-00000F03', 'CL004', 'EQBR', 'LKOH', 6500.0, 5, 2, 0),
    (5, 1002, 100502, 'M', 'S', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQBR', 'SBER', 250.50, 50, 0, 0),
    (6, 1003, 101003, 'W', 'B', 'MU0003001', 'MC0003', 'L01-00000F03', 'CL004', 'EQBR', 'SBER', 249.80, 200, 200, 103006),
    (7, 1013, 101305, 'M', 'S', 'MU0003001', 'MC0003', 'L01-00000F03', 'CL005', 'EQBR', 'GAZP', 160.10, 400, 0, 0),
    (9, 1004, 101504, 'M', 'S', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQBR', 'SBER', 250.00, 80, 0, 0),
    (11, 1005, 102005, 'M', 'B', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL002', 'EQBR', 'SBER', 250.50, 50, 0, 0),
    (13, 1014, 102406, 'M', 'B', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL002', 'EQBR', 'GAZP', 160.30, 600, 0, 0),
    (16, 1016, 103507, 'M', 'B', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQBR', 'LKOH', 6500.0, 3, 0, 0),
    (18, 1006, 104007, 'M', 'S', 'MU0003001', 'MC0003', 'L01-00000F03', 'CL005', 'EQBR', 'SBER', 251.00, 100, 0, 0),
    (19, 1007, 110008, 'M', 'B', 'MU0001001', 'MC0001', 'L01-00000F01', NULL, 'EQBR', 'SBER', 251.00, 120, 0, 0),
    (21, 1008, 113010, 'M', 'S', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQBR', 'SBER', 250.90, 300, 0, 0),
    (23, 1009, 120011, 'W', 'B', 'MU0003001', 'MC0003', 'L01-00000F03', 'CL004', 'EQBR', 'SBER', 250.90, 500, 220, 143012),
    (27, 1017, 150000, 'O', 'B', 'MU0001001', 'MC0001', 'L01-00000F01', NULL, 'EQBR', 'LKOH', 6490.0, 2, 2, 0)
) o;
INSERT INTO frc_ordersview (evdate, id, orderno, ordertime, status, buysell, usercode, firmcode, trdacccode, clientcode,
                            secboard, seccode, price, quantity, balance, withdrawtime, negdeal, cpfirmcode) VALUES
    (:today, 28, 1018, 153000, 'M', 'S', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQNE', 'SBER', 250.00, 1000, 0, 0, 'N', 'MC0001'),
    (:today, 29, 1019, 153000, 'M', 'B', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL001', 'EQNE', 'SBER', 250.00, 1000, 0, 0, 'N', 'MC0002');
INSERT INTO frc_tradesview (evdate, id, tradeno, orderno, cporderno, tradetime, microseconds, buysell, tradetype,
                            usercode, firmcode, trdacccode, clientcode, cpusercode, cpfirmcode, cptrdacccode, cpclientcode,
                            secboard, seccode, price, quantity, settledate)
SELECT :today, t.*, :today FROM (VALUES
    (8, 2006, 1013, 1011, 101305, 0, 'S', 'T', 'MU0003001', 'MC0003', 'L01-00000F03', 'CL005', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQBR', 'GAZP', 160.10, 400),
    (10, 2001, 1004, 1001, 101504, 0, 'S', 'T', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL001', 'EQBR', 'SBER', 250.00, 80),
    (12, 2002, 1005, 1002, 102005, 0, 'B', 'T', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL002', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQBR', 'SBER', 250.50, 50),
    (14, 2007, 1014, 1012, 102406, 0, 'B', 'T', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL002', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL001', 'EQBR', 'GAZP', 160.30, 600),
    (17, 2008, 1016, 1015, 103507, 0, 'B', 'T', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'MU0003001', 'MC0003', 'L01-00000F03', 'CL004', 'EQBR', 'LKOH', 6500.0, 3),
    (20, 2003, 1007, 1006, 110008, 0, 'B', 'T', 'MU0001001', 'MC0001', 'L01-00000F01', NULL, 'MU0003001', 'MC0003', 'L01-00000F03', 'CL005', 'EQBR', 'SBER', 251.00, 100),
    (22, 2004, 1008, 1007, 113010, 0, 'S', 'T', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'MU0001001', 'MC0001', 'L01-00000F01', NULL, 'EQBR', 'SBER', 251.00, 20),
    (24, 2005, 1009, 1008, 120011, 250000, 'B', 'T', 'MU0003001', 'MC0003', 'L01-00000F03', 'CL004', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQBR', 'SBER', 250.90, 280),
    (30, 2009, 1019, 1018, 153000, 0, 'B', 'N', 'MU0001001', 'MC0001', 'L01-00000F01', 'CL001', 'MU0002001', 'MC0002', 'L01-00000F02', 'CL003', 'EQNE', 'SBER', 250.00, 1000)
) t;
INSERT INTO frc_withdrawsview (evdate, id, orderno, withdrawtime, buysell, balance, price, usercode, firmcode, secboard, seccode) VALUES
    (:today, 15, 1003, 103006, 'B', 200, 249.80, 'MU0003001', 'MC0003', 'EQBR', 'SBER'),
    (:today, 25, 1011, 140007, 'B', 600, 160.10, 'MU0002001', 'MC0002', 'EQBR', 'GAZP'),
    (:today, 26, 1009, 143012, 'B', 220, 250.90, 'MU0003001', 'MC0003', 'EQBR', 'SBER');
INSERT INTO frc_spreadview SELECT :today, s.* FROM (VALUES
    (100502, 5, 'EQBR', 'SBER', 250.00, 250.50), (101003, 6, 'EQBR', 'SBER', 250.00, 250.50),
    (101504, 10, 'EQBR', 'SBER', 250.00, 250.50), (104007, 18, 'EQBR', 'SBER', 250.00, 251.00),
    (113010, 22, 'EQBR', 'SBER', 250.00, 250.90), (120000, 0, 'SMAL', 'SBER', 249.00, 252.00),
    (100204, 3, 'EQBR', 'GAZP', 160.10, 160.30), (101305, 8, 'EQBR', 'GAZP', 160.10, 160.30),
    (150000, 27, 'EQBR', 'LKOH', 6490.0, 6500.0)
) s;
-- Insiders of the issuers: client CL004 and CL001 (SBER) and the firm MC0002 (GAZP).
INSERT INTO frc_ins_report
SELECT t.seccode, t.tradeno, t.evdate, t.tradetime, t.clientcode, t.firmcode, t.buysell, t.price, t.quantity,
       t.cpclientcode, t.cpfirmcode, f.firmname, f.inn, side.p || CASE WHEN i.isfirm THEN 'firm' ELSE 'client' END,
       i.inn, s.issinn, i.passport
FROM frc_tradesview t
     JOIN (VALUES ('CL004', 'SBER', '7705123456', NULL, false), ('CL001', 'SBER', '771234567890', '4510 123456', false),
                  ('MC0002', 'GAZP', '7702000002', NULL, true)) i(code, seccode, inn, passport, isfirm) ON i.seccode = t.seccode
     CROSS JOIN (VALUES (''), ('cp')) side(p)
     JOIN dd_security s ON s.seccode = t.seccode LEFT JOIN dd_firm f ON f.partcode = CASE side.p WHEN '' THEN t.firmcode ELSE t.cpfirmcode END
WHERE i.code = CASE WHEN i.isfirm AND side.p = '' THEN t.firmcode WHEN i.isfirm THEN t.cpfirmcode
                    WHEN side.p = '' THEN t.clientcode ELSE t.cpclientcode END;
-- The day before, the insider CL001 sold SBER to CL003, from whom it buys today (EQNE).
INSERT INTO frc_ins_report VALUES ('SBER', 1990, to_char(current_date - 1, 'YYYYMMDD')::bigint, 143000, 'CL001', 'MC0001', 'S', 249.5, 500,
    'CL003', 'MC0002', 'ООО "Брокер Альфа"', '7701000001', 'client', '771234567890', '7707083893', '4510 123456');

-- Rests: each trade is a leg for the client on either side; clients without a code are left out.
CREATE TEMP TABLE legs AS
SELECT g.clgroupid, l.* FROM (
    SELECT clientcode AS restid, firmcode AS firmid, trdacccode AS trdaccid, buysell = 'B' AS buy,
           seccode, secboard, evdate, tradetime, quantity, value FROM frc_tradesview
    UNION ALL
    SELECT cpclientcode, cpfirmcode, cptrdacccode, buysell <> 'B', seccode, secboard, evdate, tradetime, quantity, value FROM frc_tradesview
) l JOIN frc_usergroups_view g ON g.restid = l.restid;
CREATE TEMP TABLE rests AS
SELECT restid, clgroupid, seccode, secboard, firmid, trdaccid, evdate, tradetime / 10000 * 10000 AS hr, tradetime / 100 * 100 AS mi,
       max(tradetime) AS lasttime, sum(CASE WHEN buy THEN quantity ELSE -quantity END) AS quantity,
       coalesce(sum(quantity) FILTER (WHERE buy), 0) AS buyqty, coalesce(sum(quantity) FILTER (WHERE NOT buy), 0) AS sellqty,
       coalesce(round(sum(value) FILTER (WHERE buy)), 0) AS buysum, coalesce(round(sum(value) FILTER (WHERE NOT buy)), 0) AS sellsum,
       count(*) FILTER (WHERE buy) AS buynum, count(*) FILTER (WHERE NOT buy) AS sellnum
FROM legs GROUP BY GROUPING SETS (
    (restid, seccode, secboard, firmid, trdaccid, evdate), (restid, seccode, secboard, firmid, trdaccid, evdate, hr),
    (clgroupid, seccode, secboard, firmid, trdaccid, evdate), (clgroupid, seccode, secboard, firmid, trdaccid, evdate, hr),
    (clgroupid, seccode, secboard, firmid, trdaccid, evdate, mi));
CREATE TEMP VIEW rest_rows AS
SELECT r.*, coalesce(r.restid, r.clgroupid) AS id, coalesce(r.mi, r.hr, r.lasttime) AS evtime, g.groupsize, g.userids
FROM rests r LEFT JOIN (SELECT clgroupid, count(*) AS groupsize, string_agg(restid, ',' ORDER BY restid) AS userids
                        FROM frc_usergroups_view GROUP BY clgroupid) g ON g.clgroupid = r.clgroupid;
INSERT INTO frc_rests_day_view SELECT id, seccode, secboard, firmid, trdaccid, evdate, evtime, quantity, buyqty, buyqty, sellqty,
    sellqty, buysum, buysum, sellsum, sellsum, buynum, buynum, sellnum, sellnum FROM rest_rows WHERE restid IS NOT NULL AND hr IS NULL;
INSERT INTO frc_rests_hour_view SELECT id, seccode, secboard, firmid, trdaccid, evdate, evtime, quantity, buyqty, buyqty, sellqty,
    sellqty, buysum, buysum, sellsum, sellsum, buynum, buynum, sellnum, sellnum FROM rest_rows WHERE restid IS NOT NULL AND hr IS NOT NULL;
INSERT INTO frc_rests_day_final_view SELECT id, seccode, secboard, firmid, trdaccid, evdate, evtime, quantity, buyqty, buyqty, sellqty,
    sellqty, buysum, buysum, sellsum, sellsum, buynum, buynum, sellnum, sellnum, groupsize, userids
    FROM rest_rows WHERE clgroupid IS NOT NULL AND hr IS NULL AND mi IS NULL;
INSERT INTO frc_rests_hour_final_view SELECT id, seccode, secboard, firmid, trdaccid, evdate, evtime, quantity, buyqty, buyqty, sellqty,
    sellqty, buysum, buysum, sellsum, sellsum, buynum, buynum, sellnum, sellnum, groupsize, userids
    FROM rest_rows WHERE clgroupid IS NOT NULL AND hr IS NOT NULL;
INSERT INTO frc_rests_min_final_view SELECT id, seccode, secboard, firmid, trdaccid, evdate, evtime, quantity, buyqty, buyqty, sellqty,
    sellqty, buysum, buysum, sellsum, sellsum, buynum, buynum, sellnum, sellnum, groupsize, userids
    FROM rest_rows WHERE clgroupid IS NOT NULL AND mi IS NOT NULL;

-- Metrics and criteria: official ones (is_official = 1) and the own ones of c4t_br (user 3). UserID 1 marks
-- what the official monitoring uses (the client refuses to change it), 0 its template.
INSERT INTO frc_metrics (metrics_id, authorid, userid, metricname, tableid, evtype, filter, formula, format, ccomment, resulttype, category, is_official) VALUES
    (1, 1, 1, 'TradeValue', 1, '4', '', 'Цена*Количество', '0.00', 'Стоимость сделки', 7, 'Объём', 1),
    (2, 1, 0, 'LotPrice', 1, '4', '', 'TradeValue/Количество', '0.00', 'Цена одной бумаги', 7, 'Цена', 1),
    (3, 3, 3, 'BigQuantity', 1, '4', '', 'Количество*10', '0', 'Количество в десятках', 6, 'Объём', 0),
    (4, 3, 3, 'AvgPrice', 2, '4', 'КолвоСделок > 0', 'СуммаСделок/КолвоСделок', '0.00', 'Средняя цена сделок по инструменту', 7, 'Цена', 0),
    (5, 3, 3, 'PriceGap', 1, '4', '', 'Цена-Инстр:ЦенаПредпослСделки', '0.00', 'Не используется заданиями', 7, 'Цена', 0);
INSERT INTO frc_criteria (criteria_id, userid, authorid, critname, filter, formula, evtype, priority, message, category,
                          reportparams, repnotify, reprequest, repreport, reportparamsex, ccomment, is_official) VALUES
    (1, 1, 1, 'BigTrade', '', 'TradeValue > 20000', 4, '1', '"Крупная сделка на " + СТРОКА(TradeValue)', 'Объём',
     '"Причина="+"Крупный объём сделки"+"\nСумма="+СТРОКА(TradeValue)', 'nstnot.dot', 'nstreq.dot', 'nstrep.dot',
     '"CriteriaGroup="+"2"+"\nSecTypeI="+СТРОКА(ВидБумаги)+"\nFVal1="+СТР(МОДУЛЬ(Цена/Инстр:ЦенаПредпослСделки-1)*100,2)+"%"+"\nVal1="+"0.3%"'
     '+"\nPrevTradePrice="+СТРОКА(Инстр:ЦенаПредпослСделки)+"\nOrderCount="+СТРОКА(КлиентИнстр:КолвоЗаявок)+"\nTradeCount="+СТРОКА(КлиентИнстр:КолвоСделок)',
     'Сделка дороже 20000', 1),
    (2, 3, 3, 'OddLot', '', 'Количество < 10', 4, '2', '"Сделка малым лотом: " + СТРОКА(Количество) + " шт."', 'Лоты', '', '', '', '', '',
     'Менее 10 бумаг', 0),
    (3, 3, 3, 'CheapTrade', 'ВидБумаги = "Акция"', 'Цена < 1', 4, '3', '"Сделка по цене ниже 1"', 'Цена', '', '', '', '', '',
     'Не используется заданиями', 0);
INSERT INTO frc_criteriagroups VALUES (1, 1, 'Объёмные критерии', 'Критерии крупных сделок', '');
INSERT INTO frc_criteria_criteriagroup VALUES (1, 1, 1);
INSERT INTO frc_securitygroups VALUES (1, 1, 'Голубые фишки', 'Самые ликвидные акции');
INSERT INTO frc_sec_secgroup VALUES (1, 1, 'SBER'), (2, 1, 'GAZP');
INSERT INTO frc_parttypes VALUES (0, 'Фирмы'), (1, 'Участники'), (2, 'Торговые счета'), (3, 'Прочие');
INSERT INTO frc_partgroups VALUES (1, 1, 'Брокеры', 'Фирмы-брокеры', 0), (2, 1, 'Счета Альфы', 'Торговые счета', 2);
INSERT INTO frc_part_partgroup VALUES (1, 1, 'MC0001'), (2, 1, 'MC0002'), (3, 2, 'L01-00000F01');

-- Tasks: 1 the official monitoring (everyone's), 2 an online task of c4t_br with result tables,
-- a chart and signals, 3 a history task of c4t_br.
INSERT INTO frc_tasks (taskid, userid, authorid, taskname, lastupdatetime, state, starttime, endtime, tasktype, xmldata) VALUES
    (1, 0, 1, 'Официальный мониторинг', :today::bigint * 1000000 + 90000, 1, :today, :today, 1,
     '<TaskData><NAME>Официальный мониторинг</NAME><LastTimeUpdate>0</LastTimeUpdate>'
     '<Tables><Table><TableId>1</TableId><NodeId>5d0c7a10-0001-4000-8000-000000000011</NodeId><Metrics><MetricID>1</MetricID><MetricID>2</MetricID></Metrics></Table></Tables>'
     '<Graphs /><Critereas><CritereaID>1</CritereaID></Critereas><AUTHORID>1</AUTHORID><TASKID>1</TASKID>'
     '<NodeID>5d0c7a10-0001-4000-8000-000000000001</NodeID></TaskData>'),
    (2, 3, 3, 'Контроль крупных сделок', :today::bigint * 1000000 + 90000, 0, :today, :today, 1,
     '<TaskData><NAME>Контроль крупных сделок</NAME><LastTimeUpdate>0</LastTimeUpdate><Tables>'
     '<Table><TableId>1</TableId><NodeId>5d0c7a10-0002-4000-8000-000000000011</NodeId><Metrics><MetricID>1</MetricID><MetricID>3</MetricID></Metrics></Table>'
     '<Table><TableId>2</TableId><NodeId>5d0c7a10-0002-4000-8000-000000000012</NodeId><Metrics><MetricID>4</MetricID></Metrics></Table></Tables>'
     '<Graphs><Graph><Name>Стоимость сделок SBER</Name><Id>1</Id><EvType>4</EvType><NodeId>5d0c7a10-0002-4000-8000-000000000021</NodeId>'
     '<Metrics><MetricID>1</MetricID></Metrics><Instrument>1</Instrument><SecCode>SBER</SecCode></Graph></Graphs>'
     '<Critereas><CritereaID>1</CritereaID><CritereaID>2</CritereaID></Critereas><AUTHORID>3</AUTHORID><TASKID>2</TASKID>'
     '<NodeID>5d0c7a10-0002-4000-8000-000000000001</NodeID></TaskData>'),
    (3, 3, 3, 'Исторический анализ лотов', 0, 0, :today, :today, 3,
     '<TaskData><NAME>Исторический анализ лотов</NAME><LastTimeUpdate>0</LastTimeUpdate><Tables /><Graphs />'
     '<Critereas><CritereaID>2</CritereaID></Critereas><AUTHORID>3</AUTHORID><TASKID>3</TASKID>'
     '<NodeID>5d0c7a10-0003-4000-8000-000000000001</NodeID></TaskData>');
INSERT INTO frc_tasks_metrics VALUES (1, 1), (1, 2), (2, 1), (2, 3), (2, 4);
INSERT INTO frc_tasks_criteria VALUES (1, 1), (2, 1), (2, 2), (3, 2);
INSERT INTO frc_tasks_chartinfo VALUES (1, 2, 'SBER');
INSERT INTO frc_tasks_charts VALUES (1, 1);
-- Results: UserMetric_k holds the task's k-th metric of the table in ascending metric id order;
-- the events are the trades (the metrics' EvType 4), the instruments those of the trades.
INSERT INTO frc_tt_events (taskid, sectype, price, quantity, usermetric_0, usermetric_1)
SELECT k.taskid, 'Акция', price, quantity, price * quantity, CASE k.taskid WHEN 1 THEN value / quantity ELSE quantity * 10 END
FROM frc_tradesview CROSS JOIN (VALUES (1), (2)) k(taskid);
INSERT INTO frc_tt_sec (taskid, tradecount, tradevalue, prevtradeprice, usermetric_0)
SELECT 2, count(*), sum(value), (array_agg(price ORDER BY id DESC))[2], sum(value) / count(*) FROM frc_tradesview GROUP BY seccode;
INSERT INTO frc_usermonitorcharts (chartid, recdate, evtime, usermetric_0)
SELECT 1, evdate, tradetime, price * quantity FROM frc_tradesview WHERE seccode = 'SBER' ORDER BY id;
-- Signals: BigTrade on the trades above 20000 (task 2 and the official monitoring), OddLot on
-- trades of less than 10 shares (tasks 2 and 3); the official ones are numbered from 101, as the
-- reports find a signal by its id alone. ReportParamsEx holds the metric values, "name=value;"
-- (OddLot's metric names its window, 2 hours, as the HFT reports read it).
INSERT INTO frc_customsignals (customsignals_id, taskid, criteriaid, critname, evdate, evtime, microseconds, evno, evtype, transname,
    tsno, message, reportparams, reportparamsex, seccode, secboard, firmcode, specialcode, trdacc, clientcode, cpfirmid, price, quantity)
SELECT row_number() OVER (ORDER BY c.taskid, t.id), c.taskid, c.criteria_id, c.critname, t.evdate, t.tradetime, t.microseconds,
       t.id, 4, 'Сделка', t.tradeno,
       CASE c.criteria_id WHEN 1 THEN 'Крупная сделка на ' || t.value ELSE 'Сделка малым лотом: ' || t.quantity || ' шт.' END,
       CASE c.criteria_id WHEN 1 THEN 'Причина=Крупный объём сделки' || chr(10) || 'Сумма=' || t.value ELSE '' END,
       CASE c.criteria_id WHEN 1 THEN 'TradeValue=' || t.value ELSE 'Количество(' || t.seccode || ',2,2)=' || t.quantity END,
       t.seccode, t.secboard, t.firmcode, t.clientcode, t.trdacccode, t.clientcode, t.cpfirmcode, t.price, t.quantity
FROM frc_tradesview t JOIN (SELECT tc.taskid, cr.* FROM frc_tasks_criteria tc JOIN frc_criteria cr ON cr.criteria_id = tc.criteriaid
                            WHERE tc.taskid > 1) c
     ON (c.criteria_id = 1 AND t.value > 20000) OR (c.criteria_id = 2 AND t.quantity < 10);
INSERT INTO frc_officialmonitorsignals (usermonitorsignals_id, taskid, criteriaid, critname, evdate, evtime, microseconds, evno, evtype,
    transname, tsno, message, reportparams, reportparamsex, seccode, secboard, firmcode, specialcode, trdacc, clientcode, cpfirmid,
    price, quantity)
SELECT 100 + rn, taskid, criteriaid, critname, evdate, evtime, microseconds, evno, evtype, transname, tsno, message, reportparams, reportparamsex,
       seccode, secboard, firmcode, specialcode, trdacc, clientcode, cpfirmid, price, quantity
FROM (SELECT row_number() OVER (ORDER BY evno) AS rn, 1 AS taskid, criteriaid, critname, evdate, evtime, microseconds, evno, evtype, transname,
             tsno, message, reportparams, reportparamsex, seccode, secboard, firmcode, specialcode, trdacc, clientcode, cpfirmid, price, quantity
      FROM frc_customsignals WHERE taskid = 2 AND criteriaid = 1) s;
UPDATE frc_officialmonitorsignals SET status = 1, aceptdate = :today, acepttime = 133000 WHERE usermonitorsignals_id = 101;
-- The official signals hold BigTrade's Excel (FSFR) report parameters evaluated, a "name=value" line each.
UPDATE frc_officialmonitorsignals s SET reportparamsex = concat_ws(chr(10), 'CriteriaGroup=2', 'SecTypeI=1',
    'FVal1=' || round(abs(s.price / p.prev - 1)::numeric * 100, 2) || '%', 'Val1=0.3%', 'PrevTradePrice=' || p.prev,
    'OrderCount=' || (SELECT count(*) FROM frc_ordersview o WHERE o.seccode = s.seccode AND o.firmcode = s.firmcode
                                                              AND o.clientcode IS NOT DISTINCT FROM s.clientcode),
    'TradeCount=' || (SELECT count(*) FROM frc_tradesview t WHERE t.seccode = s.seccode AND t.firmcode = s.firmcode
                                                              AND t.clientcode IS NOT DISTINCT FROM s.clientcode))
FROM (SELECT id, coalesce(lag(price) OVER (PARTITION BY seccode ORDER BY id), price) AS prev FROM frc_tradesview) p WHERE p.id = s.evno;

-- Client groups and a finished client-group (FPG) task with the groups it found.
INSERT INTO frc_clientgroups VALUES ('CG1', 'Клиенты Альфы', 'Связанные клиенты брокера Альфа'), ('CG2', 'Бета и Гамма', 'Клиенты разных брокеров');
INSERT INTO frc_clientgroups_details VALUES ('CG1', 'MC0001', 'CL001'), ('CG1', 'MC0001', 'CL002'), ('CG2', 'MC0002', 'CL003'), ('CG2', 'MC0003', 'CL004');
INSERT INTO frc_fpg_tasks VALUES (1, 'Поиск групп по SBER', 'SBER', 'EQBR', :today, 100000, :today, 180000, 60, 30, 10, 2, 'S');
INSERT INTO frc_fpg_task_results VALUES (1, 'FPG1'), (1, 'FPG2');
INSERT INTO frc_fpg_groups VALUES ('FPG1', 'MC0001', 'CL001', 'Покупка'), ('FPG1', 'MC0002', 'CL003', 'Продажа'),
    ('FPG2', 'MC0003', 'CL004', 'Покупка'), ('FPG2', 'MC0002', 'CL003', 'Продажа');

GRANT USAGE ON SCHEMA safraneq_cl, pelvono, nvp_taskutils TO c4t_users;
GRANT SELECT, INSERT, UPDATE, DELETE ON ALL TABLES IN SCHEMA safraneq_cl TO c4t_users;
GRANT USAGE, SELECT, UPDATE ON ALL SEQUENCES IN SCHEMA safraneq_cl TO c4t_users;
GRANT SELECT ON pelvono.ug_users, public.dual TO c4t_users;
