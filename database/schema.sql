-- Tables of the admin dashboard. Safe to load again: nothing that exists is changed.
-- last_seen, submitted_at, created_at and expires_at hold UTC times.
CREATE DATABASE IF NOT EXISTS belvonix;
USE belvonix;

-- Admin accounts; password_hash is the SHA-256 of the password as hex text.
CREATE TABLE IF NOT EXISTS users (
    user_id BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(50) NOT NULL UNIQUE,
    password_hash CHAR(64) NOT NULL,
    is_active TINYINT(1) NOT NULL DEFAULT 1
);

-- Client PCs; the client agent writes these rows and last_seen.
CREATE TABLE IF NOT EXISTS computers (
    computer_id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    pc_name VARCHAR(100) NOT NULL,
    last_seen DATETIME NULL,
    is_active TINYINT(1) NOT NULL DEFAULT 1
);

-- Submissions from the students' logbook.
CREATE TABLE IF NOT EXISTS client_logbook_submissions (
    submission_id BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    student_name VARCHAR(100) NOT NULL,
    grade VARCHAR(20) NOT NULL,
    pc_name VARCHAR(100) NOT NULL,
    submitted_at DATETIME NOT NULL,
    is_read TINYINT(1) NOT NULL DEFAULT 0
);

-- Commands queued for the client agent, which updates their status.
CREATE TABLE IF NOT EXISTS client_commands (
    command_id BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    computer_id BIGINT NOT NULL,
    command VARCHAR(50) NOT NULL,
    payload TEXT NOT NULL,
    status VARCHAR(20) NOT NULL,
    requested_by VARCHAR(50) NOT NULL,
    created_at DATETIME NOT NULL
);

-- Codes that pair a new client PC, valid until expires_at.
CREATE TABLE IF NOT EXISTS client_pairing_codes (
    code VARCHAR(16) NOT NULL PRIMARY KEY,
    created_by VARCHAR(50) NOT NULL,
    expires_at DATETIME NOT NULL
);
