-- The question importer's tables, for SQLite: sqlite3 questions.db < schema.sql
CREATE TABLE users (
    id INTEGER PRIMARY KEY,
    mandator_id TEXT NOT NULL,
    login TEXT NOT NULL,
    active INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE question_categories (
    mandator_id TEXT NOT NULL,
    category_id TEXT NOT NULL,
    language_id INTEGER NOT NULL,
    name TEXT NOT NULL,
    seminars TEXT NOT NULL,
    changed_by INTEGER NOT NULL,
    PRIMARY KEY (mandator_id, category_id, language_id)
);

CREATE TABLE questions (
    mandator_id TEXT NOT NULL,
    question_id TEXT NOT NULL,
    language_id INTEGER NOT NULL,
    category_id TEXT NOT NULL,
    time_stamp DATETIME NOT NULL,
    text TEXT NOT NULL,
    locked INTEGER NOT NULL DEFAULT 0,
    changed_by INTEGER NOT NULL,
    PRIMARY KEY (mandator_id, question_id, language_id)
);

CREATE TABLE answers (
    mandator_id TEXT NOT NULL,
    question_id TEXT NOT NULL,
    language_id INTEGER NOT NULL,
    position INTEGER NOT NULL,
    text TEXT NOT NULL,
    correct INTEGER NOT NULL,
    PRIMARY KEY (mandator_id, question_id, language_id, position)
);

CREATE TABLE learning_recommendations (
    mandator_id TEXT NOT NULL,
    category_id TEXT NOT NULL,
    seminars TEXT NOT NULL,
    changed_by INTEGER NOT NULL,
    PRIMARY KEY (mandator_id, category_id)
);
