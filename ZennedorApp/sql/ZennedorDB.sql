-- База данных Zennedor (SQL Server 2016 и новее): пользователи, потребители, счетчики, адаптеры и архивы
-- счетчиков, которые ZennedorApp записывает процедурами, и виды, которые читают отчет Excel и SyneLin.
-- Первая запись в dbo.Users разрешает загрузку: INSERT INTO dbo.Users (login) VALUES (N'admin');

CREATE TABLE dbo.Users (id INT IDENTITY PRIMARY KEY, login NVARCHAR(100) NOT NULL);
GO
CREATE TABLE dbo.Consumers (
    rowid INT IDENTITY NOT NULL, id NVARCHAR(100) NOT NULL PRIMARY KEY, is_legal BIT,
    personal_account NVARCHAR(100), legal_title NVARCHAR(100), legal_address NVARCHAR(100),
    inn NVARCHAR(100), name NVARCHAR(100), surname NVARCHAR(100), address NVARCHAR(100),
    apartment_number NVARCHAR(100), phone NVARCHAR(100), email NVARCHAR(100), date_time DATETIME);
GO
CREATE TABLE dbo.Devices (
    rowid INT IDENTITY NOT NULL, sn NVARCHAR(100) NOT NULL PRIMARY KEY, created_at DATETIME,
    last_connected DATETIME, device_type NVARCHAR(100), consumer_id NVARCHAR(100), size_type NVARCHAR(100),
    adapter_sn NVARCHAR(100), reg_date DATETIME, volume REAL, work_volume REAL, all_time INT, bad_time INT,
    verify_time INT, battery_time INT, correction REAL, z REAL, temperature REAL, pressure INT, flow REAL,
    date_time DATETIME, time_zone INT, gas_day NVARCHAR(100), pc REAL, xa REAL, xy REAL);
GO
CREATE TABLE dbo.Adapters (
    rowid INT IDENTITY NOT NULL, sn NVARCHAR(100) NOT NULL PRIMARY KEY, created_at DATETIME,
    last_connected DATETIME, adapter_type NVARCHAR(100), sensor_sn NVARCHAR(100), sensor_type NVARCHAR(100),
    version INT, ip NVARCHAR(100), port INT, sending_frequency INT, battery_time INT, voltage REAL,
    date_time DATETIME, status NVARCHAR(100), status_updated_at DATETIME, rssi INT,
    net_provider NVARCHAR(100));
GO
CREATE TABLE dbo.ArcEvent (
    rowid INT IDENTITY PRIMARY KEY, sn NVARCHAR(100) NOT NULL, date_time DATETIME NOT NULL,
    _event NVARCHAR(100), UNIQUE (sn, date_time, _event));
GO
CREATE TABLE dbo.ArcDay (
    rowid INT IDENTITY PRIMARY KEY, sn NVARCHAR(100) NOT NULL, date_time DATETIME NOT NULL, pressure REAL,
    correction REAL, volume REAL, work_volume REAL, temperature REAL, max_flow REAL, UNIQUE (sn, date_time));
GO
CREATE TABLE dbo.ArcMonth (
    rowid INT IDENTITY PRIMARY KEY, sn NVARCHAR(100) NOT NULL, date_time DATETIME NOT NULL, volume REAL,
    UNIQUE (sn, date_time));
GO

-- Запись объекта JSON (поля по порядку столбцов таблицы): строка с тем же ключом обновляется,
-- иначе добавляется; возвращает rowid строки
CREATE PROCEDURE dbo.RecordConsumer @uJson NVARCHAR(4000)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT * INTO #s FROM OPENJSON(@uJson) WITH (
        id NVARCHAR(100), is_legal BIT, personal_account NVARCHAR(100), legal_title NVARCHAR(100),
        legal_address NVARCHAR(100), inn NVARCHAR(100), name NVARCHAR(100), surname NVARCHAR(100),
        address NVARCHAR(100), apartment_number NVARCHAR(100), phone NVARCHAR(100), email NVARCHAR(100),
        date_time DATETIME);
    UPDATE t SET
        is_legal = s.is_legal, personal_account = s.personal_account, legal_title = s.legal_title,
        legal_address = s.legal_address, inn = s.inn, name = s.name, surname = s.surname,
        address = s.address, apartment_number = s.apartment_number, phone = s.phone, email = s.email,
        date_time = s.date_time
    FROM dbo.Consumers t JOIN #s s ON s.id = t.id;
    IF @@ROWCOUNT = 0 INSERT INTO dbo.Consumers SELECT * FROM #s;
    SELECT t.rowid FROM dbo.Consumers t JOIN #s s ON s.id = t.id;
END
GO
CREATE PROCEDURE dbo.RecordDevice @uJson NVARCHAR(4000)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT * INTO #s FROM OPENJSON(@uJson) WITH (
        sn NVARCHAR(100), created_at DATETIME, last_connected DATETIME, device_type NVARCHAR(100),
        consumer_id NVARCHAR(100), size_type NVARCHAR(100), adapter_sn NVARCHAR(100), reg_date DATETIME,
        volume REAL, work_volume REAL, all_time INT, bad_time INT, verify_time INT, battery_time INT,
        correction REAL, z REAL, temperature REAL, pressure INT, flow REAL, date_time DATETIME,
        time_zone INT, gas_day NVARCHAR(100), pc REAL, xa REAL, xy REAL);
    UPDATE t SET
        created_at = s.created_at, last_connected = s.last_connected, device_type = s.device_type,
        consumer_id = s.consumer_id, size_type = s.size_type, adapter_sn = s.adapter_sn,
        reg_date = s.reg_date, volume = s.volume, work_volume = s.work_volume, all_time = s.all_time,
        bad_time = s.bad_time, verify_time = s.verify_time, battery_time = s.battery_time,
        correction = s.correction, z = s.z, temperature = s.temperature, pressure = s.pressure,
        flow = s.flow, date_time = s.date_time, time_zone = s.time_zone, gas_day = s.gas_day, pc = s.pc,
        xa = s.xa, xy = s.xy
    FROM dbo.Devices t JOIN #s s ON s.sn = t.sn;
    IF @@ROWCOUNT = 0 INSERT INTO dbo.Devices SELECT * FROM #s;
    SELECT t.rowid FROM dbo.Devices t JOIN #s s ON s.sn = t.sn;
END
GO
CREATE PROCEDURE dbo.RecordAdapters @uJson NVARCHAR(4000)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT * INTO #s FROM OPENJSON(@uJson) WITH (
        sn NVARCHAR(100), created_at DATETIME, last_connected DATETIME, adapter_type NVARCHAR(100),
        sensor_sn NVARCHAR(100), sensor_type NVARCHAR(100), version INT, ip NVARCHAR(100), port INT,
        sending_frequency INT, battery_time INT, voltage REAL, date_time DATETIME, status NVARCHAR(100),
        status_updated_at DATETIME, rssi INT, net_provider NVARCHAR(100));
    UPDATE t SET
        created_at = s.created_at, last_connected = s.last_connected, adapter_type = s.adapter_type,
        sensor_sn = s.sensor_sn, sensor_type = s.sensor_type, version = s.version, ip = s.ip, port = s.port,
        sending_frequency = s.sending_frequency, battery_time = s.battery_time, voltage = s.voltage,
        date_time = s.date_time, status = s.status, status_updated_at = s.status_updated_at, rssi = s.rssi,
        net_provider = s.net_provider
    FROM dbo.Adapters t JOIN #s s ON s.sn = t.sn;
    IF @@ROWCOUNT = 0 INSERT INTO dbo.Adapters SELECT * FROM #s;
    SELECT t.rowid FROM dbo.Adapters t JOIN #s s ON s.sn = t.sn;
END
GO

-- Запись архива прибора @usn, если записи с тем же sn и date_time (событий: и _event) нет;
-- возвращает rowid новой записи, 0 - если запись уже есть
CREATE PROCEDURE dbo.InsJsonArcEvent_NOTEXISTS @uJson NVARCHAR(4000), @usn NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ArcEvent
    SELECT @usn, s.*
    FROM OPENJSON(@uJson) WITH (date_time DATETIME, _event NVARCHAR(100)) AS s
    WHERE NOT EXISTS (SELECT 1 FROM dbo.ArcEvent a WHERE a.sn = @usn AND a.date_time = s.date_time AND a._event = s._event);
    SELECT ISNULL(CAST(SCOPE_IDENTITY() AS INT), 0);
END
GO
CREATE PROCEDURE dbo.InsJsonArcDay_NOTEXISTS @uJson NVARCHAR(4000), @usn NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ArcDay
    SELECT @usn, s.*
    FROM OPENJSON(@uJson) WITH (date_time DATETIME, pressure REAL, correction REAL, volume REAL, work_volume REAL, temperature REAL, max_flow REAL) AS s
    WHERE NOT EXISTS (SELECT 1 FROM dbo.ArcDay a WHERE a.sn = @usn AND a.date_time = s.date_time);
    SELECT ISNULL(CAST(SCOPE_IDENTITY() AS INT), 0);
END
GO
CREATE PROCEDURE dbo.InsJsonArcMonth_NOTEXISTS @uJson NVARCHAR(4000), @usn NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ArcMonth
    SELECT @usn, s.*
    FROM OPENJSON(@uJson) WITH (date_time DATETIME, volume REAL) AS s
    WHERE NOT EXISTS (SELECT 1 FROM dbo.ArcMonth a WHERE a.sn = @usn AND a.date_time = s.date_time);
    SELECT ISNULL(CAST(SCOPE_IDENTITY() AS INT), 0);
END
GO

CREATE VIEW dbo.UUG AS
SELECT c.id, c.is_legal, c.personal_account, c.legal_title, c.legal_address, c.phone, c.email,
    CAST(CASE WHEN d.bad_time = 0 THEN 1 ELSE 0 END AS BIT) AS status, d.sn, d.created_at, d.last_connected,
    d.device_type, d.size_type, d.adapter_sn, d.reg_date, d.volume, d.work_volume, d.all_time, d.verify_time,
    d.battery_time AS Device_bat_time, d.correction, d.z, d.temperature, d.pressure, d.flow, d.date_time, d.time_zone,
    d.gas_day, a.version, a.ip, a.port, a.battery_time AS Adapter_bat_time, a.voltage, a.sending_frequency
FROM dbo.Devices d JOIN dbo.Consumers c ON c.id = d.consumer_id JOIN dbo.Adapters a ON a.sn = d.adapter_sn;
GO

-- Владелец прибора: наименование юр. лица или фамилия и имя
CREATE VIEW dbo.Meter_Owner AS
SELECT d.sn, CASE WHEN c.is_legal = 1 THEN c.legal_title ELSE c.surname + N' ' + c.name END AS full_name
FROM dbo.Devices d JOIN dbo.Consumers c ON c.id = d.consumer_id;
GO

-- meters: расход за день - объем за вычетом объема предыдущей записи прибора, 0 для первой
CREATE VIEW dbo.Arc_Day_View AS
SELECT o.full_name, a.sn, CAST(a.date_time AS DATE) AS day_arc, CAST(a.volume AS FLOAT) AS volume,
    CAST(a.work_volume AS FLOAT) AS work_volume,
    ISNULL(CAST(a.volume AS FLOAT) - LAG(CAST(a.volume AS FLOAT)) OVER (PARTITION BY a.sn ORDER BY a.date_time), 0) AS meters,
    CAST(a.correction AS FLOAT) AS correction, CAST(a.pressure AS FLOAT) AS pressure, CAST(a.temperature AS FLOAT) AS temperature
FROM dbo.ArcDay a LEFT JOIN dbo.Meter_Owner o ON o.sn = a.sn;
GO

CREATE VIEW dbo.Arc_Event_View AS
SELECT o.full_name, a.sn, a._event, a.date_time AS event_date FROM dbo.ArcEvent a LEFT JOIN dbo.Meter_Owner o ON o.sn = a.sn;
GO

CREATE VIEW dbo.Arc_Month_View AS
SELECT o.full_name, a.sn, CAST(a.volume AS FLOAT) AS volume, CAST(a.date_time AS DATE) AS mont_date
FROM dbo.ArcMonth a LEFT JOIN dbo.Meter_Owner o ON o.sn = a.sn;
GO
