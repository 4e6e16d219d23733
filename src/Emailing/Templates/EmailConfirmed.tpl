Hello {{model.userName}}, the code to confirm your e-mail address is {{model.token}}.
