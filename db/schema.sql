-- Check4Trick database schema for PostgreSQL: every table, view, sequence and procedure that the
-- client's SQL names, in the market schema of the stock market (safraneq_cl) plus PELVONO and the
-- nvp_TaskUtils procedures. Names are unquoted, so the client's mixed-case spellings all resolve.
-- Dates are yyyymmdd and times hhmmss, kept as BIGINT because the client computes 1000000*EVDATE.

-- Shared objects: Oracle's one-row DUAL and INSTR.
CREATE VIEW public.dual AS SELECT 'X'::varchar AS dummy;
CREATE FUNCTION public.instr(str text, sub text) RETURNS integer
    LANGUAGE sql IMMUTABLE AS $$ SELECT strpos(str, sub) $$;

-- Users of the surveillance system.
CREATE SCHEMA pelvono;
CREATE TABLE pelvono.ug_users (
    user_id integer PRIMARY KEY,
    user_code varchar NOT NULL UNIQUE,
    user_name varchar
);
-- Fails for a login that is not registered.
CREATE PROCEDURE pelvono.checkuser(login varchar) LANGUAGE plpgsql AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pelvono.ug_users WHERE lower(user_code) = lower(login)) THEN
        RAISE EXCEPTION 'Пользователь % не зарегистрирован', login;
    END IF;
END $$;

CREATE SCHEMA safraneq_cl;
SET search_path = safraneq_cl, public;

-- Dictionaries of the back end.
CREATE TABLE dd_board (secboard varchar PRIMARY KEY, boardname varchar);
CREATE TABLE dd_security (seccode varchar PRIMARY KEY, secname varchar, secboard varchar, regnumber varchar, issinn varchar);
CREATE TABLE dd_firm (partcode varchar PRIMARY KEY, firmname varchar, shortname varchar, type varchar, subtype varchar, inn varchar);
CREATE TABLE dd_account (partcode varchar PRIMARY KEY, firmcode varchar, trdacctype varchar);
CREATE TABLE frc_clientsview (firmid varchar, clientcode varchar, details varchar, PRIMARY KEY (firmid, clientcode));
CREATE VIEW frc_client_view AS SELECT firmid, clientcode AS specialcode FROM frc_clientsview;
-- Client groups of the portfolio (rests) reports: one row per client of a group.
CREATE TABLE frc_usergroups_view (clgroupid varchar, firmid varchar, clientcode varchar, userdetails varchar,
    firmname varchar, firminn varchar, restid varchar);

CREATE TABLE frc_valuetypes (type_id integer PRIMARY KEY, typename varchar, cs_type varchar);
CREATE TABLE frc_transactiontypes (transtype integer PRIMARY KEY, transname varchar);
-- The inner tables of the metrics and their built-in metrics: the rows of the formula checker's
-- dictionaries (Branelix.Pelvono.GUI.Tools/Data/tables.csv and BuiltInMetrics.csv). ViewName is
-- the table that holds a task's results, with TaskID, the ColMetricName columns of its built-in
-- metrics and UserMetric_0..4 (the task's metrics of that table by ascending id).
CREATE TABLE frc_innertables (table_id integer PRIMARY KEY, uname varchar, viewname varchar);
CREATE TABLE frc_builtinmetrics (tableid integer, colmetricname varchar, metricname varchar, resulttype integer);
-- Result types: 1 and 3 of the built-in metrics and of a criterion's message and priority,
-- 6 and 7 offered for metrics, 8 of a criterion's signal (enum MetrType).
INSERT INTO frc_valuetypes VALUES (1, 'Строка', 'System.String'), (3, 'Число', 'System.Double'),
    (6, 'Целое число', 'System.Int64'), (7, 'Вещественное число', 'System.Double'), (8, 'Логическое', 'System.Int32');
INSERT INTO frc_innertables VALUES (1, 'События', 'FRC_TT_EVENTS'), (2, 'Инстр', 'FRC_TT_SEC'), (3, 'Клиент', 'FRC_TT_CLIENT'),
    (4, 'КлиентИнстр', 'FRC_TT_CLIENTSEC'), (5, 'ФирмИнстр', 'FRC_TT_FIRMSEC'), (6, 'ПараКлиент', 'FRC_TT_CLIENTPAIR');
INSERT INTO frc_builtinmetrics VALUES
    (1, 'SECTYPE', 'ВидБумаги', 1), (1, 'PRICE', 'Цена', 3), (1, 'QUANTITY', 'Количество', 3),
    (2, 'TRADECOUNT', 'КолвоСделок', 3), (2, 'TRADEVALUE', 'СуммаСделок', 3), (2, 'PREVTRADEPRICE', 'ЦенаПредпослСделки', 3),
    (3, 'CODE', 'Код', 1), (3, 'TRADEVALUE', 'СуммаСделок', 3),
    (4, 'CODE', 'Код', 1), (4, 'TRADECOUNT', 'КолвоСделок', 3), (4, 'ORDERCOUNT', 'КолвоЗаявок', 3),
    (5, 'TRADECOUNT', 'КолвоСделок', 3), (5, 'TRADEVALUE', 'СуммаСделок', 3),
    (6, 'CODE1', 'Код1', 1), (6, 'CODE2', 'Код2', 1), (6, 'MUTUALTRADECOUNT', 'КолвоВзаимныхСделок', 3);

-- Trading data of the exchange. The CUR and FO spellings of the same columns are generated.
CREATE TABLE frc_ordersview (
    evdate bigint, id bigint PRIMARY KEY, orderno bigint, ordertime bigint, microseconds bigint DEFAULT 0,
    status char(1), negdeal char(1) DEFAULT ' ', mktlimit char(1) DEFAULT 'L', buysell char(1),
    splitflag char(1) DEFAULT ' ', immcancel char(1) DEFAULT ' ', hidden bigint DEFAULT 0, entrytype char(1) DEFAULT ' ',
    usercode varchar, firmcode varchar, cpfirmcode varchar, trdacccode varchar, clientcode varchar, brokerref varchar,
    secboard varchar, seccode varchar, price double precision, quantity bigint, balance bigint,
    yield double precision DEFAULT 0, period char(1) DEFAULT 'N', primarydist char(1) DEFAULT ' ', withdrawtime bigint DEFAULT 0,
    value double precision GENERATED ALWAYS AS (price * quantity) STORED,
    eqpart varchar GENERATED ALWAYS AS (clientcode) STORED,
    specialcode varchar GENERATED ALWAYS AS (clientcode) STORED,
    userid varchar GENERATED ALWAYS AS (usercode) STORED,
    firmid varchar GENERATED ALWAYS AS (firmcode) STORED,
    cpfirmid varchar GENERATED ALWAYS AS (cpfirmcode) STORED,
    trdaccid varchar GENERATED ALWAYS AS (trdacccode) STORED
);
CREATE TABLE frc_tradesview (
    evdate bigint, id bigint PRIMARY KEY, tradeno bigint, orderno bigint, cporderno bigint,
    tradetime bigint, microseconds bigint DEFAULT 0, buysell char(1), tradetype char(1) DEFAULT 'T', period char(1) DEFAULT 'N',
    usercode varchar, firmcode varchar, trdacccode varchar, clientcode varchar, brokerref varchar,
    cpusercode varchar, cpfirmcode varchar, cptrdacccode varchar, cpclientcode varchar, cpbrokerref varchar,
    secboard varchar, seccode varchar, price double precision, quantity bigint,
    accruedint double precision DEFAULT 0, yield double precision DEFAULT 0, settledate bigint,
    value double precision GENERATED ALWAYS AS (price * quantity) STORED,
    eqpart varchar GENERATED ALWAYS AS (clientcode) STORED,
    cpeqpart varchar GENERATED ALWAYS AS (cpclientcode) STORED,
    specialcode varchar GENERATED ALWAYS AS (clientcode) STORED,
    cpspecialcode varchar GENERATED ALWAYS AS (cpclientcode) STORED,
    userid varchar GENERATED ALWAYS AS (usercode) STORED,
    firmid varchar GENERATED ALWAYS AS (firmcode) STORED,
    trdaccid varchar GENERATED ALWAYS AS (trdacccode) STORED,
    cpuserid varchar GENERATED ALWAYS AS (cpusercode) STORED,
    cpfirmid varchar GENERATED ALWAYS AS (cpfirmcode) STORED,
    cptrdaccid varchar GENERATED ALWAYS AS (cptrdacccode) STORED
);
CREATE TABLE frc_withdrawsview (
    evdate bigint, id bigint PRIMARY KEY, orderno bigint, withdrawtime bigint, buysell char(1),
    negdeal char(1) DEFAULT ' ', mktlimit char(1) DEFAULT 'L', balance bigint, price double precision,
    usercode varchar, firmcode varchar, secboard varchar, seccode varchar
);
CREATE TABLE frc_spreadview (
    entrydate bigint, evtime bigint, evno bigint, secboard varchar, seccode varchar,
    bestbid double precision, bestask double precision
);
CREATE VIEW frc_tradesview_details AS
    SELECT t.tradeno, t.evdate, t.tradetime, t.microseconds, t.seccode, t.secboard, t.price, t.quantity, t.buysell,
           c.details, t.usercode, t.cpusercode, t.firmcode, t.specialcode
    FROM frc_tradesview t LEFT JOIN frc_clientsview c ON c.firmid = t.firmcode AND c.clientcode = t.clientcode;
-- Trades in which an insider of the issuer took part (INSTYPE: firm, cpfirm, client, cpclient).
CREATE TABLE frc_ins_report (
    seccode varchar, tradeno bigint, evdate bigint, tradetime bigint, clientid varchar, firmid varchar,
    buysell char(1), price double precision, quantity bigint, cpclientid varchar, cpfirmid varchar,
    cpfirmname varchar, cpfirminn varchar, instype varchar, inn varchar, issinn varchar, passportnumber varchar
);

-- Portfolio rests by client (RESTID) and by client group (CLGROUPID).
CREATE TABLE frc_rests_day_view (
    restid varchar, seccode varchar, secboard varchar, firmid varchar, trdaccid varchar, evdate bigint, evtime bigint,
    quantity bigint, buyqtyperiod bigint, buyqtyall bigint, sellqtyperiod bigint, sellqtyall bigint,
    buysumperiod bigint, buysumall bigint, sellsumperiod bigint, sellsumall bigint,
    buynumperiod bigint, buynumall bigint, sellnumperiod bigint, sellnumall bigint
);
CREATE TABLE frc_rests_hour_view (LIKE frc_rests_day_view);
CREATE TABLE frc_rests_day_final_view (LIKE frc_rests_day_view, groupsize bigint, userids varchar);
ALTER TABLE frc_rests_day_final_view RENAME restid TO clgroupid;
CREATE TABLE frc_rests_hour_final_view (LIKE frc_rests_day_final_view);
CREATE TABLE frc_rests_min_final_view (LIKE frc_rests_day_final_view);

-- Rights and logs.
CREATE TABLE frc_action_control_list (user_id integer, action_id integer, PRIMARY KEY (user_id, action_id));
CREATE SEQUENCE frc_action_client_log_id_seq;
CREATE TABLE frc_action_client_log (id integer PRIMARY KEY, updatedt timestamp, user_name varchar, rec_type integer, rec_note varchar);
CREATE SEQUENCE frc_st_clientdblog_seq;
CREATE TABLE frc_st_clientdblog (recid integer PRIMARY KEY, usid varchar, cusr varchar, sqlreq varchar(3999), ip varchar);
-- Saved state trees, one row per user: the client's INSERT fails once the row is there, and its UPDATE writes it.
CREATE TABLE frc_usersettings (userid integer PRIMARY KEY, userxml text, upddate bigint, updtime bigint);

-- Metrics, criteria and groups.
CREATE SEQUENCE frc_metrics_seq START 1000;
CREATE TABLE frc_metrics (
    metrics_id integer PRIMARY KEY, authorid integer, userid integer, metricname varchar NOT NULL, tableid integer,
    evtype varchar NOT NULL DEFAULT '', filter varchar NOT NULL DEFAULT '', formula varchar NOT NULL DEFAULT '',
    format varchar DEFAULT '', ccomment varchar DEFAULT '', resulttype integer, category varchar DEFAULT '',
    is_official integer NOT NULL DEFAULT 0, is_blocked integer NOT NULL DEFAULT 0
);
CREATE SEQUENCE frc_criteria_seq START 100;
CREATE TABLE frc_criteria (
    criteria_id integer PRIMARY KEY, userid integer, authorid integer, critname varchar NOT NULL,
    filter varchar NOT NULL DEFAULT '', formula varchar NOT NULL DEFAULT '', message varchar NOT NULL DEFAULT '',
    evtype integer, priority varchar, initiator varchar DEFAULT '', mergetime integer DEFAULT 0, category varchar DEFAULT '',
    reportparams varchar DEFAULT '', repnotify varchar DEFAULT '', reprequest varchar DEFAULT '', repreport varchar DEFAULT '',
    reportparamsex varchar DEFAULT '', ccomment varchar DEFAULT '', comparingfields varchar DEFAULT '0',
    is_official integer NOT NULL DEFAULT 0, is_blocked integer NOT NULL DEFAULT 0
);
CREATE SEQUENCE frc_criteriagroups_seq START 100;
CREATE TABLE frc_criteriagroups (criteriagroups_id integer PRIMARY KEY, userid integer, name varchar, ccomment varchar, filter varchar);
CREATE SEQUENCE frc_criteria_criteriagroup_seq START 100;
CREATE TABLE frc_criteria_criteriagroup (criteria_criteriagroup_id integer PRIMARY KEY, criteriagroupid integer, criteriaid integer);
CREATE SEQUENCE frc_securitygroups_sec START 100;
CREATE TABLE frc_securitygroups (secgroups_id integer PRIMARY KEY, userid integer, name varchar, ccomment varchar);
CREATE SEQUENCE frc_sec_secgroup_sec START 100;
CREATE TABLE frc_sec_secgroup (sec_secgroup_id integer PRIMARY KEY, secgroupid integer, seccode varchar);
CREATE TABLE frc_parttypes (parttype_id integer PRIMARY KEY, parttypename varchar);
CREATE SEQUENCE frc_partgroups_seq START 100;
CREATE TABLE frc_partgroups (partgroups_id integer PRIMARY KEY, userid integer, name varchar, ccomment varchar, parttype integer);
CREATE SEQUENCE frc_part_partgroup_seq START 100;
CREATE TABLE frc_part_partgroup (part_partgroup_id integer PRIMARY KEY, partgroupid integer, partid varchar);

-- Surveillance tasks. USERID 0 shares a task with every user; State 1 runs it; TaskType 1 is
-- online, 3 history; XmlData is the serialized TaskData.
CREATE SEQUENCE frc_tasks_seq START 100;
CREATE TABLE frc_tasks (
    taskid integer PRIMARY KEY DEFAULT nextval('frc_tasks_seq'), userid integer, authorid integer, taskname varchar,
    lastupdatetime bigint DEFAULT 0, state integer DEFAULT 0, xmldata text, starttime bigint, endtime bigint,
    tasktype integer DEFAULT 1, needsend integer DEFAULT 0, changedate bigint DEFAULT 0, metrictypepriority varchar DEFAULT '0',
    needmail integer DEFAULT 0, email varchar DEFAULT '', needattach integer DEFAULT 0, userseq varchar DEFAULT ''
);
-- The task engine's mark: a task set running has run, at LastUpdateTime (yyyymmddhhmmss).
CREATE FUNCTION frc_tasks_started() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
    NEW.lastupdatetime := to_char(localtimestamp, 'YYYYMMDDHH24MISS')::bigint;
    RETURN NEW;
END $$;
CREATE TRIGGER frc_tasks_started BEFORE UPDATE OF state ON frc_tasks FOR EACH ROW WHEN (NEW.state = 1)
    EXECUTE FUNCTION frc_tasks_started();
CREATE VIEW frc_tasksview AS
    SELECT taskid AS id, taskname, userid, authorid, tasktype,
           CASE WHEN state = 1 THEN 'Запущено' WHEN lastupdatetime = 0 THEN 'Не запускалось'
                ELSE 'Остановлено пользователем' END AS statename
    FROM frc_tasks;
CREATE TABLE frc_tasks_criteria (taskid integer, criteriaid integer);
CREATE TABLE frc_tasks_metrics (taskid integer, metricid integer);
CREATE SEQUENCE frc_tasks_chartinfo_seq START 100;
CREATE TABLE frc_tasks_chartinfo (tasks_chartinfo_id integer PRIMARY KEY DEFAULT nextval('frc_tasks_chartinfo_seq'),
    taskid integer, seccode varchar);
CREATE TABLE frc_tasks_charts (chartid integer, metricid integer);
CREATE TABLE frc_usermonitorcharts (
    usermonitorcharts_id integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY, chartid integer, recdate bigint, evtime bigint,
    usermetric_0 numeric, usermetric_1 numeric, usermetric_2 numeric, usermetric_3 numeric, usermetric_4 numeric
);
-- The result tables named in FRC_INNERTABLES.
CREATE TABLE frc_tt_events (taskid integer, sectype varchar, price double precision, quantity double precision,
    usermetric_0 numeric, usermetric_1 numeric, usermetric_2 numeric, usermetric_3 numeric, usermetric_4 numeric
);
CREATE TABLE frc_tt_sec (taskid integer, tradecount double precision, tradevalue double precision, prevtradeprice double precision,
    usermetric_0 numeric, usermetric_1 numeric, usermetric_2 numeric, usermetric_3 numeric, usermetric_4 numeric
);
CREATE TABLE frc_tt_client (taskid integer, code varchar, tradevalue double precision,
    usermetric_0 numeric, usermetric_1 numeric, usermetric_2 numeric, usermetric_3 numeric, usermetric_4 numeric
);
CREATE TABLE frc_tt_clientsec (taskid integer, code varchar, tradecount double precision, ordercount double precision,
    usermetric_0 numeric, usermetric_1 numeric, usermetric_2 numeric, usermetric_3 numeric, usermetric_4 numeric
);
CREATE TABLE frc_tt_firmsec (taskid integer, tradecount double precision, tradevalue double precision,
    usermetric_0 numeric, usermetric_1 numeric, usermetric_2 numeric, usermetric_3 numeric, usermetric_4 numeric
);
CREATE TABLE frc_tt_clientpair (taskid integer, code1 varchar, code2 varchar, mutualtradecount double precision,
    usermetric_0 numeric, usermetric_1 numeric, usermetric_2 numeric, usermetric_3 numeric, usermetric_4 numeric
);

-- Signals of the tasks (FRC_CUSTOMSIGNALS) and of the official monitoring (its id is
-- USERMONITORSIGNALS_ID). STATUS is the id of the user who accepted the signal, 0 while unread.
CREATE TABLE frc_customsignals (
    customsignals_id bigint PRIMARY KEY, taskid integer, criteriaid integer, critname varchar, criteriagroupid integer DEFAULT 0,
    evdate bigint, evtime bigint, microseconds bigint DEFAULT 0, evno bigint, evtype integer, transname varchar, tsno bigint,
    message varchar, reportparams varchar DEFAULT '', reportparamsex varchar DEFAULT '',
    seccode varchar, secboard varchar, firmcode varchar, specialcode varchar, trdacc varchar, clientcode varchar,
    cpfirmid varchar, price double precision, quantity bigint,
    status integer DEFAULT 0, aceptdate bigint DEFAULT 0, acepttime bigint DEFAULT 0,
    qryno varchar DEFAULT '', qrydate varchar DEFAULT '', replyno varchar DEFAULT '', replydate varchar DEFAULT '',
    notifyno varchar DEFAULT '', notifydate varchar DEFAULT '', reportno varchar DEFAULT '', reportdate varchar DEFAULT ''
);
CREATE TABLE frc_officialmonitorsignals (LIKE frc_customsignals INCLUDING DEFAULTS INCLUDING CONSTRAINTS);
ALTER TABLE frc_officialmonitorsignals RENAME customsignals_id TO usermonitorsignals_id;
ALTER TABLE frc_officialmonitorsignals ADD PRIMARY KEY (usermonitorsignals_id);
-- All signals: 'C' of online tasks, 'H' of history tasks, 'O' of the official monitoring.
CREATE VIEW frc_signalsview AS
    SELECT s.customsignals_id, CASE WHEN t.tasktype = 3 THEN 'H' ELSE 'C' END AS signaltype, NULL::bigint AS usermonitorsignals_id,
           s.taskid, s.criteriaid, s.critname, c.priority, c.category, s.criteriagroupid, s.evdate, s.evtime, s.microseconds,
           s.evno, s.evtype, s.transname, s.tsno, s.message, s.reportparams, s.reportparamsex, s.seccode, s.secboard,
           s.firmcode, s.specialcode, s.trdacc, s.clientcode, s.cpfirmid, s.price, s.quantity, s.status, s.aceptdate, s.acepttime,
           s.qryno, s.qrydate, s.replyno, s.replydate, s.notifyno, s.notifydate, s.reportno, s.reportdate
    FROM frc_customsignals s LEFT JOIN frc_tasks t ON t.taskid = s.taskid LEFT JOIN frc_criteria c ON c.criteria_id = s.criteriaid
    UNION ALL
    SELECT s.usermonitorsignals_id, 'O', s.usermonitorsignals_id,
           s.taskid, s.criteriaid, s.critname, c.priority, c.category, s.criteriagroupid, s.evdate, s.evtime, s.microseconds,
           s.evno, s.evtype, s.transname, s.tsno, s.message, s.reportparams, s.reportparamsex, s.seccode, s.secboard,
           s.firmcode, s.specialcode, s.trdacc, s.clientcode, s.cpfirmid, s.price, s.quantity, s.status, s.aceptdate, s.acepttime,
           s.qryno, s.qrydate, s.replyno, s.replydate, s.notifyno, s.notifydate, s.reportno, s.reportdate
    FROM frc_officialmonitorsignals s LEFT JOIN frc_criteria c ON c.criteria_id = s.criteriaid;
CREATE VIEW frc_officialsignalsview AS
    SELECT *, trdacc AS trdacccode FROM frc_signalsview WHERE signaltype = 'O';
CREATE VIEW frc_signalreportex AS
    SELECT s.customsignals_id AS signal_id, s.signaltype, s.evdate, s.evtime, s.evno, s.critname, s.evtype, s.transname, s.tsno,
           s.seccode, s.secboard, s.message, d.secname, d.regnumber, s.price, s.quantity, s.firmcode AS firmid, s.cpfirmid,
           s.firmcode, s.clientcode, s.specialcode, f.shortname AS firmshortname, f.firmname, s.reportparamsex, s.reportparams,
           c.repnotify, c.reprequest, c.repreport, s.qryno, s.qrydate, s.replyno, s.replydate,
           s.notifyno, s.notifydate, s.reportno, s.reportdate
    FROM frc_signalsview s LEFT JOIN frc_criteria c ON c.criteria_id = s.criteriaid
         LEFT JOIN dd_security d ON d.seccode = s.seccode LEFT JOIN dd_firm f ON f.partcode = s.firmcode;
CREATE VIEW frc_signalreport AS SELECT * FROM frc_signalreportex WHERE signaltype = 'C';
CREATE VIEW frc_signalreport_online AS SELECT * FROM frc_signalreportex WHERE signaltype = 'O';
CREATE VIEW frc_signalreport_hist AS SELECT * FROM frc_signalreportex WHERE signaltype = 'H';

-- Client groups and the client-group (FPG) tasks that find them.
CREATE TABLE frc_clientgroups (groupid varchar PRIMARY KEY, groupname varchar, groupdesc varchar);
CREATE TABLE frc_clientgroups_details (groupid varchar, firmcode varchar, specialcode varchar);
CREATE SEQUENCE frc_fpg_tasks_id_seq START 100;
CREATE TABLE frc_fpg_tasks (
    taskid integer PRIMARY KEY, task_name varchar, seccode varchar, secboard varchar,
    date_start bigint, time_start bigint, date_end bigint, time_end bigint,
    time_range double precision, shift_time_range double precision, time_step integer, threshold double precision, task_state varchar
);
CREATE TABLE frc_fpg_task_results (taskid integer, fpg_group_id varchar);
CREATE TABLE frc_fpg_groups (fpg_group_id varchar, firmid varchar, specialcode varchar, trans_type varchar);

-- Tasks utilities (an Oracle package there; a schema here).
CREATE SCHEMA nvp_taskutils;
-- Removes a task, its links to metrics, criteria and charts, and what it produced.
CREATE PROCEDURE nvp_taskutils.deletetask(p_taskid integer) LANGUAGE plpgsql AS $$
DECLARE v varchar;
BEGIN
    FOR v IN SELECT viewname FROM frc_innertables LOOP
        EXECUTE format('DELETE FROM %s WHERE taskid = $1', v) USING p_taskid;
    END LOOP;
    DELETE FROM frc_usermonitorcharts WHERE chartid IN (SELECT tasks_chartinfo_id FROM frc_tasks_chartinfo WHERE taskid = p_taskid);
    DELETE FROM frc_tasks_charts WHERE chartid IN (SELECT tasks_chartinfo_id FROM frc_tasks_chartinfo WHERE taskid = p_taskid);
    DELETE FROM frc_tasks_chartinfo WHERE taskid = p_taskid;
    DELETE FROM frc_tasks_criteria WHERE taskid = p_taskid;
    DELETE FROM frc_tasks_metrics WHERE taskid = p_taskid;
    DELETE FROM frc_customsignals WHERE taskid = p_taskid;
    DELETE FROM frc_tasks WHERE taskid = p_taskid;
END $$;
-- Stores the request, reply, notification and report numbers and dates of a signal of the given
-- type ('O' official, 'C' or 'H' task signal).
CREATE PROCEDURE nvp_taskutils.updatesignal(p_id bigint, p_type varchar, p_qrydate varchar, p_qryno varchar,
    p_replydate varchar, p_replyno varchar, p_notifydate varchar, p_notifyno varchar, p_reportdate varchar, p_reportno varchar)
LANGUAGE plpgsql AS $$
BEGIN
    IF p_type = 'O' THEN
        UPDATE frc_officialmonitorsignals SET qrydate = p_qrydate, qryno = p_qryno, replydate = p_replydate, replyno = p_replyno,
            notifydate = p_notifydate, notifyno = p_notifyno, reportdate = p_reportdate, reportno = p_reportno
        WHERE usermonitorsignals_id = p_id;
    ELSE
        UPDATE frc_customsignals SET qrydate = p_qrydate, qryno = p_qryno, replydate = p_replydate, replyno = p_replyno,
            notifydate = p_notifydate, notifyno = p_notifyno, reportdate = p_reportdate, reportno = p_reportno
        WHERE customsignals_id = p_id;
    END IF;
END $$;
-- Cancels the blank (task 0) of the official monitoring: its task rows and the official signals
-- raised under it.
CREATE PROCEDURE cancelofficialmonitorblank() LANGUAGE plpgsql AS $$
BEGIN
    CALL nvp_taskutils.deletetask(0);
    DELETE FROM frc_officialmonitorsignals WHERE taskid = 0;
END $$;
