CREATE TABLE IF NOT EXISTS c_message (
    rec_id INTEGER PRIMARY KEY AUTOINCREMENT,
    receiver_id INTEGER,
    creator_id INTEGER,
    subject TEXT,
    content TEXT,
    is_handled INTEGER,
    is_read INTEGER,
    created_time TIMESTAMP DEFAULT CURRENT_TIMESTAMP
);
