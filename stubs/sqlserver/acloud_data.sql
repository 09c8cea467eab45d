-- The stand-in's terminal: start.sh copies this row for each of this machine's MAC addresses.
-- project_id names the Firestore stand-in's folder; the key is a placeholder that nothing checks.
INSERT INTO 端末テーブル VALUES (
    '000000000000', '0001',
    'Data Source=tcp:127.0.0.1,1433;Initial Catalog=evvedor;User ID=mideria;Password=mideria;Connect Timeout=5',
    'service_account', 'mideria-salon', 'stub-key-id',
    '-----BEGIN PRIVATE KEY-----\nstub\n-----END PRIVATE KEY-----\n',
    'receipt@mideria-salon.iam.gserviceaccount.com', '100000000000000000001',
    'https://accounts.google.com/o/oauth2/auth', 'https://oauth2.googleapis.com/token',
    'https://www.googleapis.com/oauth2/v1/certs',
    'https://www.googleapis.com/robot/v1/metadata/x509/receipt%40mideria-salon.iam.gserviceaccount.com');
