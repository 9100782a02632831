-- Schema and seed of the support database that the FAQ window reads and writes (src/FAQ.cs).
-- Load into the database named in the DbConnection setting, e.g. `mariadb support < faq_schema.sql`.
-- Loading again resets the tables.
SET NAMES utf8mb4;

DROP TABLE IF EXISTS `support_faq`, `support_faq_stat`, `support_que_wrong`, `support_app_rating`;

-- The six frequent questions, read in this order; columns 1 and 2 are the question and the answer.
CREATE TABLE `support_faq` (
  `id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `question` VARCHAR(255) NOT NULL,
  `answer` TEXT NOT NULL
) DEFAULT CHARSET = utf8mb4;

-- Clicks on each of the six questions, in row 0.
CREATE TABLE `support_faq_stat` (
  `id` INT NOT NULL PRIMARY KEY,
  `one` INT NOT NULL DEFAULT 0,
  `two` INT NOT NULL DEFAULT 0,
  `three` INT NOT NULL DEFAULT 0,
  `four` INT NOT NULL DEFAULT 0,
  `five` INT NOT NULL DEFAULT 0,
  `six` INT NOT NULL DEFAULT 0
);

-- Typed questions that the answer service could not answer.
CREATE TABLE `support_que_wrong` (
  `id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `question` TEXT NOT NULL
) DEFAULT CHARSET = utf8mb4;

-- Counts of unanswered and answered typed questions, in row 1.
CREATE TABLE `support_app_rating` (
  `id` INT NOT NULL PRIMARY KEY,
  `ans_wrong` INT NOT NULL DEFAULT 0,
  `ans_right` INT NOT NULL DEFAULT 0
);

INSERT INTO `support_faq` (`question`, `answer`) VALUES
('Как подключить модуль к компьютеру?', 'Подключите модуль к компьютеру кабелем USB и запустите конфигуратор. Модуль появится в списке устройств через несколько секунд.'),
('Как обновить прошивку модуля?', 'Выберите модуль в списке устройств, откройте вкладку «Прошивка» и нажмите «Обновить». Не отключайте кабель до конца обновления.'),
('Конфигуратор не видит модуль, что делать?', 'Проверьте кабель и попробуйте другой порт USB. Если модуль так и не появился, перезапустите конфигуратор.'),
('Как сохранить настройки модуля в файл?', 'Откройте меню «Настройки» и выберите «Сохранить в файл». Сохранённый файл можно загрузить в другой модуль того же типа.'),
('Как выбрать автомобиль в каталоге?', 'В окне каталога выберите марку, модель и год выпуска автомобиля. Конфигуратор подставит подходящие настройки.'),
('Где найти инструкцию по установке?', 'Инструкции по установке открываются из меню «Справка» конфигуратора.');

INSERT INTO `support_faq_stat` (`id`) VALUES (0);
INSERT INTO `support_app_rating` (`id`) VALUES (1);
